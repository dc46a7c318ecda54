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
/// Runs a job in a new AppDomain, where the scripts' static state starts as in a new process; the
/// job hands back what it found through the domain's data.
/// </summary>
static class Fresh
{
    public static AppDomain Run(CrossAppDomainDelegate job)
    {
        AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
        domain.DoCallBack(job);
        return domain;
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
    /// Runs frames of 0.01 s until done is true, or gives up after the given seconds of real time.
    /// </summary>
    public static bool FramesUntil(Func<bool> done, double realSeconds = 20)
    {
        DateTime end = DateTime.Now.AddSeconds(realSeconds);
        while (!done() && DateTime.Now < end)
        {
            Thread.Sleep(10);
            PlayerLoop.Frame(0.01f);
        }
        return done();
    }
}

/// <summary>
/// A local HTTP server: it keeps each request's first line and body, and answers with Status and
/// Body, or, when Stall is set, with the headers and half of the body, and then waits until the
/// client drops the request.
/// </summary>
sealed class LocalServer : IDisposable
{
    public class Request
    {
        public string Line;
        public string Body;
    }

    readonly TcpListener listener;
    public readonly ManualResetEvent Dropped = new ManualResetEvent(false);
    public readonly BlockingCollection<Request> Requests = new BlockingCollection<Request>();
    public string Status = "200 OK";
    public string Body = string.Empty;
    public bool Stall;

    public LocalServer(string address = "127.0.0.1", int port = 0)
    {
        listener = new TcpListener(IPAddress.Parse(address), port);
        listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public int Port
    {
        get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
    }

    /// <summary>
    /// The next request, or null when none comes within the given seconds.
    /// </summary>
    public Request Next(double seconds = 20)
    {
        Request request;
        return Requests.TryTake(out request, TimeSpan.FromSeconds(seconds)) ? request : null;
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(state => Answer(client));
            }
        }
        catch (SocketException)
        {
        }
    }

    void Answer(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            string line = reader.ReadLine();
            int length = 0;
            for (string header = reader.ReadLine(); !string.IsNullOrEmpty(header); header = reader.ReadLine())
            {
                if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    length = int.Parse(header.Substring(15).Trim());
            }
            char[] body = new char[length];
            for (int read = 0; read < length; )
                read += reader.Read(body, read, length - read);
            Requests.Add(new Request { Line = line, Body = new string(body) });

            byte[] content = Encoding.UTF8.GetBytes(Body);
            string head = "HTTP/1.1 " + Status + "\r\nContent-Length: " + (Stall ? content.Length * 2 : content.Length) + "\r\nConnection: close\r\n\r\n";
            byte[] reply = Encoding.ASCII.GetBytes(head).Concat(content).ToArray();
            stream.Write(reply, 0, reply.Length);
            if (Stall)
            {
                try
                {
                    stream.Read(new byte[1], 0, 1);
                }
                catch (IOException)
                {
                }
                Dropped.Set();
            }
        }
    }

    public void Dispose()
    {
        listener.Stop();
    }
}

/// <summary>
/// Sends the requests that the scripts make to a named host to a local server instead, through
/// .NET's own request prefixes.
/// </summary>
class LocalRoute : IWebRequestCreate
{
    static readonly LocalRoute route = new LocalRoute();
    static readonly Dictionary<string, int> ports = new Dictionary<string, int>();

    public static void To(string prefix, int port)
    {
        ports[prefix] = port;
        WebRequest.RegisterPrefix(prefix, route);
    }

    public WebRequest Create(Uri uri)
    {
        int port = ports.First(pair => uri.AbsoluteUri.StartsWith(pair.Key)).Value;
        return WebRequest.CreateDefault(new Uri("http://127.0.0.1:" + port + uri.PathAndQuery));
    }
}
