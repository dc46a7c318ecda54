/*
 * Tests run the report, licence, first-loading and app-start code against LocalServer instances,
 * with LocalRoute sending the fixed report hosts to them. They compare request lines and bodies
 * with fields and MD5 signs rebuilt here. Fields parses a query or body, and AssertSignedReport
 * and AssertPosted check a request's fields against expected ones. Static state a test changes,
 * such as the platform, channel ids, ServerId and the local path, is put back in finally blocks so
 * that other tests see their usual values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Assets.Define;
using Assets.Progress;
using Assets.ui;
using UnityEngine;
using Xunit;

/// <summary>
/// Start-up and error reports, each run through the scripts as GameLoader joins them, against
/// local servers.
/// </summary>
public class ReportTests
{
    const string ApmReport = "https://apm-report.example/";

    /// <summary>
    /// Splits at the first '=' only, so a value may hold one; empty pieces from a leading or
    /// doubled '&amp;' are skipped, and a repeated key throws in ToDictionary, which fails the
    /// test.
    /// </summary>
    static Dictionary<string, string> Fields(string text)
    {
        return text.Split('&').Where(pair => pair.Length > 0).Select(pair => pair.Split(new[] { '=' }, 2))
            .ToDictionary(pair => pair[0], pair => pair[1]);
    }

    static string Md5(string text)
    {
        // Upper-case hex, since the sign is compared as text.
        return string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
    }

    /// <summary>
    /// Runs InitMiniGame.Init for a channel over licence strings that were "kept", and gives them.
    /// </summary>
    static string[] Licence(int appId, int miniGameId)
    {
        // Both strings start as "kept" so each assert can tell which ones Init overwrote and which
        // it left alone.
        LoadingUI.mStrBanHaoLeft = LoadingUI.mStrBanHaoRight = "kept";
        InitMiniGame.AppId = appId;
        InitMiniGame.MiniGameId = miniGameId;
        InitMiniGame.Init();
        return new[] { LoadingUI.mStrBanHaoLeft, LoadingUI.mStrBanHaoRight };
    }

    [Fact]
    public void ChannelsSetTheirLicenceText()
    {
        using (LocalServer apm = new LocalServer())
        using (new Scene())
        {
            LocalRoute.To(ApmReport, apm.Port);
            try
            {
                // AppId 1 is expected to set only the left text, and AppIds 4 and 6 neither; AppId
                // 3 with MiniGameId 7 clears both to empty, and AppId 2 with 983 sets both.
                Assert.Contains("2018SR038317", Licence(1, 0)[0]);
                Assert.Equal("kept", LoadingUI.mStrBanHaoRight);
                Assert.Equal(new[] { "kept", "kept" }, Licence(4, 0));
                Assert.Equal(new[] { "kept", "kept" }, Licence(6, 0));
                Assert.Equal(new[] { "", "" }, Licence(3, 7));
                string[] both = Licence(2, 983);
                Assert.Contains("2016SR237284", both[0]);
                Assert.Contains("新广出审[2016]4909号", both[1]);
                // Across all these runs exactly one report, code 1000, is expected at the report
                // server, and no second one arrives.
                Assert.Matches(@"^POST /xgw/report/apm_point\?code=1000&", apm.Next().Line);
                Assert.Null(apm.Next(1));
            }
            finally
            {
                // Put back to 0 so later scenes start on the default channel.
                InitMiniGame.AppId = InitMiniGame.MiniGameId = 0;
            }
        }
    }

    [Fact]
    public void ParamsToStringSortsLeavesOutEmptyValuesAndSigns()
    {
        Dictionary<string, string> param = new Dictionary<string, string> { { "b", "2" }, { "a", "1" }, { "c", "" }, { "d", null } };

        // c and d are left out for their empty and null values, and the rest are sorted by key;
        // the sign is the MD5 of "a1b2" followed by SignKey and comes last.
        Assert.Equal("a=1&b=2&sign=" + Md5("a1b2" + ApmData.SignKey), ApmData.ParamsToString(param));
    }

    /// <summary>
    /// The request is a POST to the report's path with the given fields and the base ones, and no
    /// others (a value of "*" only has to be there), signed over them all.
    /// </summary>
    static void AssertSignedReport(LocalServer.Request request, string report, string fields)
    {
        string prefix = "POST /xgw/report/" + report + "?";
        Assert.StartsWith(prefix, request.Line);
        Dictionary<string, string> query = Fields(request.Line.Substring(prefix.Length).Split(' ')[0]);
        string sign = query["sign"];
        query.Remove("sign");
        // These are the base fields every report carries; device is Desktop because
        // SystemInfo.deviceType gives Desktop here, and time is a "*" field.
        Dictionary<string, string> expected = Fields(fields + "&game=mcsd&platform=0&device=Desktop&time=*&did=" + SystemInfo.deviceUniqueIdentifier);
        // A "*" field takes the request's own value, so only its presence is checked; if the field
        // is missing it stays "*" and the compare fails.
        foreach (string key in expected.Keys.Where(key => expected[key] == "*" && query.ContainsKey(key)).ToList())
            expected[key] = query[key];
        Assert.Equal(expected.OrderBy(field => field.Key), query.OrderBy(field => field.Key));
        // The sign is rebuilt over the received fields in ordinal key order, so upper-case keys
        // come before lower-case ones. Each key and value are joined with nothing between them,
        // then SignKey is appended.
        Assert.Equal(Md5(string.Concat(query.OrderBy(field => field.Key, StringComparer.Ordinal).Select(field => field.Key + field.Value)) + ApmData.SignKey), sign);
    }

    [Fact]
    public void ReportsSendTheirSignedUrlWithTheBaseFields()
    {
        using (LocalServer apm = new LocalServer())
        using (new Scene())
        {
            LocalRoute.To(ApmReport, apm.Port);
            JaldetecApm.Init("mcsd", GameLoader.instance);
            try
            {
                JaldetecApm.ReportStep(SELROZAApmCode.LoadedDll);
                // LoadedDll is expected as code 1020, with the id from GetJaldetecDID as k.
                AssertSignedReport(apm.Next(), "apm_point", "code=1020&k=" + ApmData.GetJaldetecDID());
                JaldetecApm.ReportApm(7, "key", "value", "ext");
                AssertSignedReport(apm.Next(), "apm_point", "code=7&k=key&v=value&ext=ext");
                JaldetecApm.ReportCreateRoleData("account");
                // reg_time is a "*" field here, checked only for presence, while a login reports
                // it as 0.
                AssertSignedReport(apm.Next(), "create_role", "account_id=account&reg_time=*");
                ApmData.ServerId = "9";
                JaldetecApm.ReportLogin("account");
                AssertSignedReport(apm.Next(), "role_login", "account_id=account&reg_time=0&server_id=9");
            }
            finally
            {
                ApmData.ServerId = null;
            }
        }
    }

    [Fact]
    public void AReportWhoseHostCannotBeReachedIsTriedFourTimesInAll()
    {
        using (LocalServer gateway = new LocalServer { Status = "502 Bad Gateway" })
        using (new Scene())
        {
            LocalRoute.To(ApmReport, gateway.Port);
            JaldetecApm.Init("mcsd", GameLoader.instance);
            JaldetecApm.ReportLogin("account");

            // A 502 from the gateway is expected to give the first try and three retries, four
            // requests in all, and no fifth afterwards.
            Assert.True(Scene.FramesUntil(() => gateway.Requests.Count >= 4));
            Assert.False(Scene.FramesUntil(() => gateway.Requests.Count > 4, 1));
        }
    }

    static void AssertPosted(string fields, LocalServer.Request post)
    {
        // Every expected field must appear in the body; extra fields such as log_time may be there
        // too.
        Assert.Subset(new HashSet<string>(post.Body.Split('&')), new HashSet<string>(fields.Split('&')));
    }

    [Fact]
    public void ErrorLogPostsTheSetValuesThroughTheLookedUpAddress()
    {
        using (LocalServer lookup = new LocalServer { Body = "127.0.0.2;127.0.0.3" })
        using (LocalServer apm = new LocalServer("127.0.0.2", 80) { Body = "1" })
        {
            LoaderNetworkAPM.UnicomProxyItem.mDNS = "http://127.0.0.1:" + lookup.Port + "/d?dn=apm.example";
            LoaderNetworkAPM log = LoaderNetworkAPM.Instance();
            log.SetUID("u1");
            log.SetServer(3);
            log.SetDevice("did1");
            log.SetDeviceName("phone1");
            log.SetOSName("ios");
            log.SetOSVertion("17");
            log.SetMNO("mno1");
            log.SetNM("wifi");
            log.SendErrorCode(11, 0, "250");

            Assert.Equal("GET /d?dn=apm.example HTTP/1.1", lookup.Next().Line);
            LocalServer.Request post = apm.Next();
            // The request line carries the full URL with the looked-up name, as a request sent
            // through a proxy does, while the connection goes to the looked-up address.
            Assert.Equal("POST http://apm.example/api/apm/YOUR_APP_ID HTTP/1.1", post.Line);
            AssertPosted("server_id=3&uid=u1&code=11&code_msg=250&did=did1&device_name=phone1&os=ios&os_version=17&Mno=mno1&Nm=wifi", post);
            // log_time is local time as yyyyMMddHHmmss and must lie within a minute before now,
            // allowing one second ahead.
            DateTime logTime = DateTime.ParseExact(Fields(post.Body)["log_time"], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            Assert.InRange((DateTime.Now - logTime).TotalSeconds, -1, 60);

            // The static setters are expected to change the values the next log sends, replacing
            // those set on the instance.
            LoaderNetworkAPM.SetUIDStatic("u2");
            LoaderNetworkAPM.SetServerStatic(4);
            LoaderNetworkAPM.SetDeviceStatic("did2");
            LoaderNetworkAPM.SetDeviceNameStatic("phone2");
            LoaderNetworkAPM.SetOSNameStatic("android");
            LoaderNetworkAPM.SetOSVertionStatic("14");
            LoaderNetworkAPM.SetMNOStatic("mno2");
            LoaderNetworkAPM.SetNMStatic("4g");
            LoaderNetworkAPM.SendLog(12);
            AssertPosted("server_id=4&uid=u2&code=12&did=did2&device_name=phone2&os=android&os_version=14&Mno=mno2&Nm=4g", apm.Next());
            // A uid passed to SendLog is expected to stay for the later log that passes none.
            LoaderNetworkAPM.SendLog(13, 42);
            AssertPosted("uid=42", apm.Next());
            LoaderNetworkAPM.SendLog(14);
            AssertPosted("uid=42", apm.Next());

            // An answer that is not an address must stop the post: the lookup is still asked, but
            // nothing reaches the report server.
            lookup.Body = "no address";
            LoaderNetworkAPM.SendLog(15);
            Assert.NotNull(lookup.Next());
            Assert.Null(apm.Next(1));
        }
    }

    [Fact]
    public void FirstLoadingLogIsSentOnlyOnTheFirstWindowsLaunch()
    {
        RuntimePlatform platform = Application.platform;
        using (LocalServer lookup = new LocalServer { Body = "127.0.0.3" })
        using (LocalServer apm = new LocalServer("127.0.0.3", 80) { Body = "1" })
        {
            LoaderNetworkAPM.UnicomProxyItem.mDNS = "http://127.0.0.1:" + lookup.Port + "/d?dn=apm.example";
            try
            {
                // With _FirstLoading already present, code 1 must not be posted; the first post
                // expected at the server is code 3.
                PlayerPrefs.DeleteKey("_FirstLoadingDll");
                PlayerPrefs.SetInt("_FirstLoading", 1);
                Application.platform = RuntimePlatform.WindowsPlayer;
                ApmFirstLoading.Init();
                ApmFirstLoading.SendFirstLoadingLog(1);

                // On Linux, even with _FirstLoading absent, nothing is posted and _FirstLoadingDll
                // is not written.
                PlayerPrefs.DeleteKey("_FirstLoading");
                Application.platform = RuntimePlatform.LinuxPlayer;
                ApmFirstLoading.Init();
                ApmFirstLoading.SendFirstLoadingLog(2);
                Assert.False(PlayerPrefs.HasKey("_FirstLoadingDll"));

                // On Windows with the key absent, code 3 is posted, and the following Init and
                // send post nothing, so only the first launch is reported.
                Application.platform = RuntimePlatform.WindowsPlayer;
                ApmFirstLoading.Init();
                ApmFirstLoading.SendFirstLoadingLog(3);
                AssertPosted("code=3", apm.Next());

                ApmFirstLoading.Init();
                ApmFirstLoading.SendFirstLoadingLog(4);
                Assert.Null(apm.Next(1));
            }
            finally
            {
                Application.platform = platform;
            }
        }
    }

    /// <summary>
    /// Starts the scene on an Android device that gives the identifiers that are not null, and
    /// returns the app-start request that reaches the stats server.
    /// </summary>
    static string AppStart(LocalServer stats, string slot0, string slot1, string meid)
    {
        // Slots from the previous call are cleared; the phone service throws for any identifier
        // not given.
        AndroidDevice.Imei.Clear();
        if (slot0 != null)
            AndroidDevice.Imei[0] = slot0;
        if (slot1 != null)
            AndroidDevice.Imei[1] = slot1;
        AndroidDevice.Meid = meid;
        using (new Scene())
            return stats.Next().Line;
    }

    [Fact]
    public void AppStartRecordSendsTheFirstIdentifierTheDeviceGives()
    {
        RuntimePlatform platform = Application.platform;
        using (LocalServer stats = new LocalServer())
        {
            LocalRoute.To("http://stats.example:10204/", stats.Port);
            try
            {
                Application.platform = RuntimePlatform.Android;
                InitMiniGame.AppId = 5;
                // The expected order is IMEI slot 0, then slot 1, then the MEID, then
                // SystemInfo.deviceUniqueIdentifier when the device gives none; the appVersion of
                // 5 matches AppId.
                Assert.Equal("GET /app_start?imei0=first&appVersion=5 HTTP/1.1", AppStart(stats, "first", "second", "meid"));
                Assert.Equal("GET /app_start?imei0=second&appVersion=5 HTTP/1.1", AppStart(stats, null, "second", "meid"));
                Assert.Equal("GET /app_start?imei0=meid&appVersion=5 HTTP/1.1", AppStart(stats, null, null, "meid"));
                Assert.Equal("GET /app_start?imei0=" + SystemInfo.deviceUniqueIdentifier + "&appVersion=5 HTTP/1.1", AppStart(stats, null, null, null));

                // AppId 4 on Android and AppId 5 on Linux must both send nothing to the stats
                // server.
                InitMiniGame.AppId = 4;
                new Scene().Dispose();
                Application.platform = RuntimePlatform.LinuxPlayer;
                InitMiniGame.AppId = 5;
                new Scene().Dispose();
                Assert.Null(stats.Next(1));
            }
            finally
            {
                Application.platform = platform;
                InitMiniGame.AppId = 0;
            }
        }
    }

    [Fact]
    public void OnlyWindowsReadsLocalResourcesFromStreamingAssets()
    {
        RuntimePlatform platform = Application.platform;
        try
        {
            // mLocalPath is set first so the Linux run can show that Init leaves it unchanged.
            PathDefine.mLocalPath = Application.persistentDataPath;
            Application.platform = RuntimePlatform.LinuxPlayer;
            InitPlatform.Init();
            Assert.Equal(Application.persistentDataPath, PathDefine.mLocalPath);

            Application.platform = RuntimePlatform.WindowsPlayer;
            InitPlatform.Init();
            Assert.Equal(Application.streamingAssetsPath, PathDefine.mLocalPath);
        }
        finally
        {
            Application.platform = platform;
            PathDefine.mLocalPath = Application.persistentDataPath;
        }
    }
}
