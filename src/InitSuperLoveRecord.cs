/*
 * Sends one app-start request. Run starts SaveOpenClient as a coroutine on GameLoader.instance.
 * That coroutine acts only on Android when InitMiniGame.AppId is 5: it calls GetIMEI to fill the
 * three id fields, picks one id, puts it into a stats URL, and logs the response text or the
 * error.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class InitSuperLoveRecord
{
    string imei0 = string.Empty;
    string imei1 = string.Empty;
    string meid = string.Empty;

    public void Init()
    {
        Run();
    }

    public void Run()
    {
        GameLoader.instance.StartCoroutine(SaveOpenClient());
    }

    void GetIMEI()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject tm = jo.Call<AndroidJavaObject>("getSystemService", "phone");
        // Each query has its own try block, so an exception in one leaves that field empty and the
        // remaining queries still run.
        try
        {
            imei0 = tm.Call<string>("getImei", 0);
        }
        catch (System.Exception)
        {
            
        }
        try
        {
            imei1 = tm.Call<string>("getImei", 1);
        }
        catch (System.Exception)
        {

        }
        try
        {
            meid = tm.Call<string>("getMeid");
        }
        catch (System.Exception)
        {

        }
        // Releases the Java references in the reverse order of their creation.
        tm.Dispose();
        jo.Dispose();
        jc.Dispose();
    }

    IEnumerator SaveOpenClient()
    {
        if (Application.platform == RuntimePlatform.Android && InitMiniGame.AppId == 5)
        {
            string url;
            GetIMEI();
            string unique_imei = string.Empty;
            // Ids are tried in this order: slot 0, then slot 1, then MEID, then Unity's
            // deviceUniqueIdentifier. For example, an empty slot 0 with a filled slot 1 sends the
            // slot 1 value.
            if (!string.IsNullOrEmpty(imei0))
            {
                unique_imei = imei0;
            }
            else
            {
                if (!string.IsNullOrEmpty(imei1))
                {
                    unique_imei = imei1;
                }
                else
                {
                    if (!string.IsNullOrEmpty(meid))
                    {
                        unique_imei = meid;
                    }
                    else
                    {
                        unique_imei = SystemInfo.deviceUniqueIdentifier;
                    }
                }
            }
            // Because of the guard above, the appVersion parameter always carries the AppId, 5.
            url = "http://stats.example:10204/app_start?imei0=" + unique_imei + "&appVersion=" + InitMiniGame.AppId.ToString();
            WWW www = new WWW(url);
            // The coroutine is suspended until the request ends. A non-null error then marks a
            // failed request.
            yield return www;
            if (www.error != null)
            {
                Debug.LogError(www.error);
            }
            else
            {
                Debug.Log(www.text);
            }
            www.Dispose();
        }

    }
}
