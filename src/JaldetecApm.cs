/*
 * Reports game events to HTTP endpoints. Each report builds a parameter dictionary, adds the
 * shared base fields through ApmData.AddApmBaseData, and turns the result into a sorted, signed
 * query string with ApmData.ParamsToString. That string is appended to the endpoint URL and
 * posted. Init must run first, because until then every report method returns at once. Sends run
 * as coroutines on the MonoBehaviour given to Init, and that MonoBehaviour also drives the
 * retries.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;


public class JaldetecApm 
{
    private const string URL_REPORT_GAME_OPEN = "https://apm-report.example/xgw/report/game_open?";
    private const string URL_REPORT_CREATE    = "https://apm-report.example/xgw/report/create_role?";
    private const string URL_REPORT_LOGIN     = "https://apm-report.example/xgw/report/role_login?";
    private const string URL_REPORT_LOGOUT    = "https://apm-report.example/xgw/report/role_logout?";
    private const string URL_REPORT_APM       = "https://apm-report.example/xgw/report/apm_point?";
    private const string URL_REPORT_PAY       = "https://apm-report.example/xgw/report/role_pay?";
    private const string URL_REPORT_VAILD_ROLE = "https://apm-report.example/xgw/report/vaild_role?";

    private static bool mIsInit;
    private static string mServer = string.Empty;
    private static MonoBehaviour mMonoBehaviour;

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="gameName">平台游戏名/标识</param>
    public static void Init(string gameName,MonoBehaviour mono)
    {
        mIsInit = true;
        mMonoBehaviour = mono;
        ApmData.Init(gameName);
    }

    /// <summary>
    /// 上报指定ID的步骤
    /// </summary>
    public static void ReportStep(int code)
    {
        // The key is the IMEI when one was read, otherwise the stored per-install id, otherwise
        // empty; when it is empty, no "k" field is added.
        ReportApm(code,ApmData.GetJaldetecDID(),null);
    }

    /// <summary>
    /// 上报游戏APM
    /// </summary>
    /// <param name="code">apm编码</param>
    public static void ReportApm(int code,string key,string value,string ext = null)
    {
        if (!mIsInit)
            return;

        // Null or empty key, value and ext are left out. ParamsToString would also skip empty
        // values, which keeps them out of both the query and the signature.
        var data = new Dictionary<string, string>();
        data["code"] = code.ToString();
        if (!string.IsNullOrEmpty(key))
        {
            data["k"] = key;            
        }
        if (!string.IsNullOrEmpty(value))
        {
            data["v"] = value;
        }
        if (!string.IsNullOrEmpty(ext))
        {
            data["ext"] = ext;
        }

        ApmData.AddApmBaseData(data);

        // ParamsToString sorts the keys and joins every non-empty key and value, then appends
        // SignKey. The upper-case MD5 hex of that joined string goes last as "sign=...". For
        // example, code=1020 with the base fields yields "code=1020&device=...&...&sign=<32 hex
        // chars>".
        string url = URL_REPORT_APM + ApmData.ParamsToString(data);

        Commit(url);
    }

    /// <summary>
    /// 上报游戏创建角色数据
    /// </summary>
    /// <param name="account_id">账号ID</param>
    public static void ReportCreateRoleData(string account_id)
    {
        if (!mIsInit)
            return;

        var data = new Dictionary<string, string>();
        data["account_id"] = account_id;
        // reg_time is the current Unix time in seconds, while ReportLogin sends a fixed "0". A
        // null or empty account_id is dropped from the query and from the signature.
        data["reg_time"] = ApmData.GetUnixTime().ToString();

        ApmData.AddApmBaseData(data);

        string url = URL_REPORT_CREATE + ApmData.ParamsToString(data);

        Commit(url);
    }

    /// <summary>
    /// 上报游戏角色登陆数据
    /// </summary>
    /// <param name="account_id">账号ID</param>
    public static void ReportLogin(string account_id)
    {
        if (!mIsInit)
            return;

        var data = new Dictionary<string, string>();
        data["account_id"] = account_id;
        data["reg_time"] = "0";

        ApmData.AddApmBaseData(data);

		string url = URL_REPORT_LOGIN + ApmData.ParamsToString(data);

		Commit(url);
    }

    #region 提交/重传 
    /// <summary>
    /// times counts the retries still allowed. With the default of 3, a URL that keeps failing is
    /// sent four times in all, and each retry starts as a new coroutine.
    /// </summary>
    private static void Commit(string url, int times = 3)
    {
        if (!mMonoBehaviour)
        {
             AsyncCommit(url, times);
        }
        else
        {
            mMonoBehaviour.StartCoroutine(AsyncCommit(url, times));
        }
    }

    private static IEnumerator AsyncCommit(string url, int times)
    {
        Debug.Log("commit:" + url);
        WWWForm data = null;
        // All parameters travel in the URL's query string; no form fields are added.
        using (UnityWebRequest www = UnityWebRequest.Post(url, data))
        {
            www.method = "POST";

            yield return www.Send();

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log(www.error);

                if (times > 0)
                {
                    Commit(url, times - 1);
                }
            }
            else
            {
                Debug.Log("Upload complete!");
            }
        }
    }
    #endregion
}
