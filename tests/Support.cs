using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The scripts share static state, as in one player process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a job in a new AppDomain, where the scripts' static state starts as in a new process. The
/// job reads what it is given and hands back what it found through the domain's data.
/// </summary>
static class Fresh
{
    public static AppDomain Run(CrossAppDomainDelegate job, params object[] given)
    {
        AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
        domain.SetData("given", given);
        domain.DoCallBack(job);
        return domain;
    }

    public static object Given(int index)
    {
        return ((object[])AppDomain.CurrentDomain.GetData("given"))[index];
    }

    public static void Found(string name, object value)
    {
        AppDomain.CurrentDomain.SetData(name, value);
    }
}

/// <summary>
/// The example's scene, destroyed again at the end of a test.
/// </summary>
sealed class Scene : IDisposable
{
    public readonly GameObject[] roots = Host.BuildScene();

    public Transform Canvas
    {
        get { return roots[1].transform.Find("LoadingCanvas"); }
    }

    public void Dispose()
    {
        foreach (GameObject root in roots)
            UnityEngine.Object.Destroy(root);
    }

    /// <summary>
    /// Runs frames of the given seconds until done is true, or gives up after 20 s of real time.
    /// </summary>
    public static bool FramesUntil(Func<bool> done, float seconds = 0.01f)
    {
        DateTime end = DateTime.Now.AddSeconds(20);
        while (!done() && DateTime.Now < end)
        {
            Thread.Sleep(10);
            PlayerLoop.Frame(seconds);
        }
        return done();
    }
}
