using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the host's part, as Unity's player would: sets the channel a build is for, makes the scene's
/// objects and runs frames in real time, then prints what the screen shows.
/// Arguments: platform, AppId and MiniGameId (defaults: this machine's platform, 0, 0).
/// </summary>
public static class Host
{
    public static void Main(string[] args)
    {
        if (args.Length > 0)
            Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[0]);
        InitMiniGame.AppId = args.Length > 1 ? int.Parse(args[1]) : 0;
        InitMiniGame.MiniGameId = args.Length > 2 ? int.Parse(args[2]) : 0;

        GameObject[] scene = BuildScene();
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (last < 3)
        {
            Thread.Sleep(16);
            double now = clock.Elapsed.TotalSeconds;
            PlayerLoop.Frame((float)(now - last));
            last = now;
        }

        Transform canvas = scene[1].transform.Find("LoadingCanvas");
        Console.WriteLine("licence left: " + canvas.Find("txt_publication_left").GetComponent<Text>().text);
        Console.WriteLine("licence right: " + canvas.Find("txt_publication_right").GetComponent<Text>().text);
        Console.WriteLine("tips: " + canvas.Find("txt_tips").GetComponent<Text>().text);
        Console.WriteLine("percent: " + canvas.Find("txt_percent").GetComponent<Text>().text);
        Console.WriteLine("bar fill: " + canvas.Find("img_jindutiao").GetComponent<Image>().fillAmount);
        Console.WriteLine("splash shown: " + canvas.Find("img_splash").gameObject.activeSelf);
        Console.WriteLine("logo shown: " + (bool)scene[2]);
        Renderer renderer = scene[3].GetComponent<Renderer>();
        Console.WriteLine("lightmap: index " + renderer.lightmapIndex + ", scale-offset " + renderer.lightmapScaleOffset);
    }

    /// <summary>
    /// Makes UICamera, Driver with its LoadingCanvas, a fading logo and a lightmapped renderer, in
    /// that order. GameLoader goes on Driver last, as its Awake looks the others up.
    /// </summary>
    public static GameObject[] BuildScene()
    {
        GameObject uiCamera = new GameObject("UICamera");
        uiCamera.AddComponent<Camera>();
        GameObject driver = new GameObject("Driver");
        GameObject canvas = Child(driver, "LoadingCanvas");
        canvas.AddComponent<Canvas>();
        Child(canvas, "img_jindutiao").AddComponent<Image>();
        foreach (string name in new[] { "txt_tips", "txt_percent", "txt_publication_left", "txt_publication_right" })
            Child(canvas, name).AddComponent<Text>();
        Child(canvas, "img_splash").AddComponent<Image>();

        GameObject logo = new GameObject("Logo");
        logo.AddComponent<Image>();
        logo.AddComponent<ImageFade>();

        // Inactive while its fields are set, as a loaded scene sets them before Awake.
        GameObject lightmapped = new GameObject("Lightmapped");
        lightmapped.SetActive(false);
        LightmapInfo info = lightmapped.AddComponent<LightmapInfo>();
        info.lightmapRenderer = lightmapped.AddComponent<Renderer>();
        info.lightmapIndex = 2;
        info.lightmapScaleOffset = new Vector4(0.5f, 0.5f, 0.25f, 0);
        lightmapped.SetActive(true);

        driver.AddComponent<GameLoader>();
        return new[] { uiCamera, driver, logo, lightmapped };
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }
}
