using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text;
using System;
using System.Security.Cryptography;


public class ApmData
{
    private static System.Security.Cryptography.MD5 md5Hash = MD5.Create();
    /// <summary>
    /// 签名使用的秘钥(需与服务端一致)
    /// </summary>
    public static string SignKey = "YOUR_SIGN_KEY";

    //游戏平台所有上报数据
    public static string Game  = null;
    public static float Time  = 0;
    public static string Sign  = null;
    public static string Platform  = null;
    public static string Channal  = null;
    public static string Package  = null;
    public static string Device  = null;
    public static string Did  = null;
    public static string ServerId = null;
    public static string UniDID = null;
    public static string IMEI;

    public static void Init(string gameName)
    {
        Game = gameName;
        Platform = "0";
        Device = UnityEngine.SystemInfo.deviceType.ToString();
        Did = UnityEngine.SystemInfo.deviceUniqueIdentifier;
        UniDID = GetUniID();
        IMEI = GetIMEI();
    }

    static string GetUniID()
    {
		string uid = PlayerPrefs.GetString ("JaldetecUniDID");

		if (string.IsNullOrEmpty(uid))
		{
			uid = UnityEngine.SystemInfo.deviceUniqueIdentifier;

			PlayerPrefs.SetString("JaldetecUniDID",uid);
			PlayerPrefs.Save();
		}
		return uid;
    }

    /// <summary>
    /// 添加上报游戏平台的数据
    /// </summary>
    public static void AddApmBaseData(Dictionary<string, string> param)
    {
        long unixTime = GetUnixTime();
        param["game"] = Game;
        param["time"] = unixTime.ToString();
        param["platform"] = Platform;
        param["device"] = Device;
        param["did"] = Did;

        if (!string.IsNullOrEmpty(ServerId))
        {
            param["server_id"] = ServerId;
        }
    }


    /// <summary>
    /// 参数转成字符串(需要去空值/排序/拼接散列字符串/签名)
    /// </summary>
    public static string ParamsToString(Dictionary<string, string> param)
    {
        var keys = param.Keys.ToList<string>();
        keys.Sort();
        string s = string.Empty;
        string sign = string.Empty;
        for (int i = 0; i < keys.Count; i++)
        {
            var key = keys[i];
            var val = param[key]; 

            if (string.IsNullOrEmpty(val))
                continue;
            
            sign += key + val;
            s += key + "=" + val + "&";
        }

        sign += SignKey;

        string signMD5 = GetMD5Hash(sign).ToUpper();
        s += "sign=" + signMD5;

        return s;
    }

    public static string GetMD5Hash(string input)
    {
        // Convert the input string to a byte array and compute the hash.
        byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

        // Create a new Stringbuilder to collect the bytes
        // and create a string.
        StringBuilder sBuilder = new StringBuilder();

        // Loop through each byte of the hashed data 
        // and format each one as a hexadecimal string.
        for (int i = 0; i < data.Length; i++)
        {
            sBuilder.Append(data[i].ToString("x2"));
        }

        // Return the hexadecimal string.
        return sBuilder.ToString();
    }

    public static long GetUnixTime()
    {
        DateTime now = DateTime.Now;
        return (now.ToUniversalTime().Ticks - 621355968000000000) / TimeSpan.TicksPerSecond;
    }

    public static string GetJaldetecDID()
    {
        if (!string.IsNullOrEmpty(IMEI))
        {
            return IMEI;
        }

        if (!string.IsNullOrEmpty(UniDID))
        {
            return UniDID;
        }

        return string.Empty;
    }
    

    private static string GetIMEI()
    {
        #if UNITY_EDITOR
        return null;
        #endif

        if (Application.platform != RuntimePlatform.Android)
        {
            return null;
        }



        AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = up.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaObject jo = activity.Call<AndroidJavaObject>("getSystemService", "phone");

        try
        {
            return jo.Call<string>("getImei", 0);
        }
        catch (Exception)
        {
        }

        try
        {
            return jo.Call<string>("getImei", 1);
        }
        catch (Exception)
        {
        }

        try
        {
            return jo.Call<string>("getMeid");
        }
        catch (Exception)
        {
        }
        return null;
    }
}
