/*
 * Tests drive the loading scripts by hand. The tests' Scene helper builds the scene, and
 * PlayerLoop.Frame is called with chosen seconds so that timed code moves on by exact amounts.
 * Downloads come from a LocalServer on the loopback address, and the tests check the request lines
 * it receives.
 */
using System;
using System.Text;
using Assets.Define;
using Assets.Progress;
using Assets.ui;
using loader;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The loading screen, downloads, the CDN lookup and the two scene components.
/// </summary>
public class LoadingTests
{
    [Fact]
    public void LoadingScreenShowsTheUpdateProgressUntilReleased()
    {
        using (Scene scene = new Scene())
        {
            Text tips = scene.Canvas.Find("txt_tips").GetComponent<Text>();
            Text size = scene.Canvas.Find("txt_percent").GetComponent<Text>();
            LoadingUI.SetPrecent(0.456f, "1.2MB/5MB");
            // 0.456 is expected to show as 45%, so the percent is cut off rather than rounded to
            // 46; the size text is shown as it was passed.
            Assert.Equal("更新游戏:45%", tips.text);
            Assert.Equal("1.2MB/5MB", size.text);
            Assert.Equal(0.456f, scene.Canvas.Find("img_jindutiao").GetComponent<Image>().fillAmount);

            LoadingUI.Release();
            LoadingUI.Update();
            // After Release and one Update, the screen's references are expected to be gone:
            // SetPrecent throws and the texts keep their last values.
            Assert.Throws<NullReferenceException>(() => LoadingUI.SetPrecent(1, "5MB/5MB"));
            Assert.Equal("更新游戏:45%", tips.text);
            Assert.Equal("1.2MB/5MB", size.text);
        }
    }

    [Fact]
    public void DownloadGivesWhatTheServerSentAndBypassesCaches()
    {
        using (LocalServer server = new LocalServer { Body = "payload" })
        {
            string site = "http://127.0.0.1:" + server.Port;
            WWWLoader loader = new WWWLoader();
            loader.Load(site + "/a.bin");
            // The default loader adds a time field to the query so each request gets past caches;
            // the regex checks that digits are there, not what they are.
            Assert.Matches(@"^GET /a\.bin\?time=\d+ HTTP", server.Next().Line);
            Assert.True(Scene.FramesUntil(loader.IsDone));
            Assert.True(loader.IsSuccess());
            Assert.Equal("payload", loader.GetText());
            Assert.Equal(Encoding.UTF8.GetBytes("payload"), loader.GetBytes());
            // 7 is the UTF-8 byte count of "payload".
            Assert.Equal(7, loader.GetSize());

            loader.Load(site + "/a.bin?v=2");
            // When a query is already present, the time field is joined with & rather than ?; new
            // WWWLoader(false) sends the URL unchanged.
            Assert.Matches(@"^GET /a\.bin\?v=2&time=\d+ HTTP", server.Next().Line);
            new WWWLoader(false).Load(site + "/b.bin");
            Assert.StartsWith("GET /b.bin HTTP", server.Next().Line);

            // A 404 must end the load as done but not successful, with a non-empty error.
            server.Status = "404 Not Found";
            loader.Load(site + "/missing.bin");
            Assert.True(Scene.FramesUntil(loader.IsDone));
            Assert.False(loader.IsSuccess());
            Assert.NotEmpty(loader.Error());
        }
    }

    [Fact]
    public void AStalledDownloadTimesOutAndLoadingAgainDropsIt()
    {
        using (LocalServer server = new LocalServer { Body = "part", Stall = true })
        {
            string url = "http://127.0.0.1:" + server.Port + "/big.bin";
            WWWLoader loader = new WWWLoader();
            loader.Load(url);
            Assert.True(Scene.FramesUntil(() => loader.GetProgress() > 0));
            // Three frames of 1.5 s (4.5 s) must leave the stalled load running and a fourth (6 s)
            // must time it out, so the expected limit lies above 4.5 s and at most 6 s of these
            // frames.
            for (int i = 0; i < 3; i++)
            {
                PlayerLoop.Frame(1.5f);
                loader.GetProgress();
            }
            Assert.False(loader.IsDone());
            PlayerLoop.Frame(1.5f);
            loader.GetProgress();
            Assert.True(loader.IsTimeOut());
            Assert.True(loader.IsDone());
            Assert.False(loader.IsSuccess());

            server.Stall = false;
            server.Body = "whole";
            // Loading again on the same loader must drop the stalled connection, which the server
            // signals within five seconds, and must clear the timed-out state for the new
            // download.
            loader.Load(url);
            Assert.True(server.Dropped.WaitOne(5000));
            Assert.True(Scene.FramesUntil(loader.IsDone));
            Assert.False(loader.IsTimeOut());
            Assert.Equal("whole", loader.GetText());
        }
    }

    [Fact]
    public void CdnNameIsTheHostOfTheCdnPath()
    {
        PathDefine.mCDNPath = "http://cdn.example/res/";
        Assert.Equal("cdn.example", PathDefine.GetCDNName());
        foreach (string path in new[] { null, "cdn.example/res/", "http://", "http://cdn.example" })
        {
            PathDefine.mCDNPath = path;
            Assert.Equal(string.Empty, PathDefine.GetCDNName());
        }

        PathDefine.mCDNPath = "http://localhost/res/";
        Assert.Equal("127.0.0.1", PathDefine.GetCDNIP());
        PathDefine.mCDNPath = "http://cdn.invalid/res/";
        Assert.Equal("找不到指定的Host:cdn.invalid", PathDefine.GetCDNIP());
    }

    [Fact]
    public void ImageFadeFallsFromThreeAndDestroysTheObjectBelowZero()
    {
        using (Scene scene = new Scene())
        {
            GameObject logo = scene.roots[2];
            Image image = logo.GetComponent<Image>();
            // The alpha is expected to start at 3 and fall by each frame's seconds: 3−1 = 2, then
            // 2−2 = 0. At exactly 0 the object still lives, and another 0.5 s takes it below zero
            // and destroys it.
            PlayerLoop.Frame(1);
            Assert.Equal(2, image.color.a);
            PlayerLoop.Frame(2);
            Assert.Equal(0, image.color.a);
            Assert.True(logo);
            PlayerLoop.Frame(0.5f);
            Assert.False(logo);
        }
    }

    [Fact]
    public void LightmapInfoGivesItsRendererTheStoredSettingsOnAwake()
    {
        using (Scene scene = new Scene())
        {
            LightmapInfo info = scene.roots[3].GetComponent<LightmapInfo>();
            Renderer renderer = scene.roots[3].GetComponent<Renderer>();
            Assert.Equal(info.lightmapIndex, renderer.lightmapIndex);
            Assert.Equal(info.lightmapScaleOffset, renderer.lightmapScaleOffset);
        }

        // lightmapRenderer is left unset here, so the Renderer beside it must not take index 3.
        GameObject unset = new GameObject("Unset");
        unset.SetActive(false);
        unset.AddComponent<LightmapInfo>().lightmapIndex = 3;
        Renderer other = unset.AddComponent<Renderer>();
        unset.SetActive(true);
        Assert.NotEqual(3, other.lightmapIndex);
        // Destroying it removes it from GameObject.all, so frames run by other tests don't update
        // it.
        UnityEngine.Object.Destroy(unset);
    }

    [Fact]
    public void ProgressEndCallsTheLastCallbackSet()
    {
        AbsProgress step = new AbsProgress();
        // End with no callback set must not throw; a second SetEndCallback replaces the first
        // instead of adding to it.
        step.End();
        string called = string.Empty;
        step.SetEndCallback(() => called += "first");
        step.SetEndCallback(() => called += "last");
        step.End();
        Assert.Equal("last", called);
    }
}
