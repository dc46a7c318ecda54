/*
 * Runs the channel-one start in a new AppDomain so the scripts' static state begins fresh, and the
 * job reports what it sees through that domain's data. The test then checks the left publication
 * text, the canvas camera and sorting order, and whether the splash is active at 1.9 and 2.1
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTest
{
    [Fact]
    public void GameLoaderShowsTheChannelLicenceOnTheUICameraAndHidesTheSplashAfterTwoSeconds()
    {
        System.AppDomain run = Fresh.Run(StartChannelOne);

        Assert.Contains("软著证件号:2018SR038317", (string)run.GetData("left"));
        Assert.True((bool)run.GetData("on UI camera"));
        Assert.Equal(500, run.GetData("sorting order"));
        Assert.True((bool)run.GetData("splash at 1.9 s"));
        Assert.False((bool)run.GetData("splash at 2.1 s"));
    }

    static void StartChannelOne()
    {
        InitMiniGame.AppId = 1;
        Scene scene = new Scene();
        Transform view = scene.Canvas;
        Canvas canvas = view.GetComponent<Canvas>();
        Fresh.Found("left", view.Find("txt_publication_left").GetComponent<Text>().text);
        Fresh.Found("on UI camera", canvas.worldCamera == scene.roots[0].GetComponent<Camera>());
        Fresh.Found("sorting order", canvas.sortingOrder);
        GameObject splash = view.Find("img_splash").gameObject;
        // Nineteen frames of 0.1 s reach 1.9 s, and the two frames below reach 2.1 s, one check on
        // each side of two seconds.
        for (int i = 0; i < 19; i++)
            PlayerLoop.Frame(0.1f);
        Fresh.Found("splash at 1.9 s", splash.activeSelf);
        PlayerLoop.Frame(0.1f);
        PlayerLoop.Frame(0.1f);
        Fresh.Found("splash at 2.1 s", splash.activeSelf);
    }
}
