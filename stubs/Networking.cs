// Stand-in for the Unity engine: downloads and uploads over HTTP with .NET's own WebRequest, which
// honours the default web proxy. It reads no Unity bundle format. Not Unity's code.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class AsyncOperation
    {
        volatile bool done;

        public bool isDone { get => done; internal set => done = value; }

        public float progress { get; internal set; }
    }

    /// <summary>
    /// One HTTP exchange on a pool thread. A failed request (unknown host, refused, a status other
    /// than 2xx) sets error.
    /// </summary>
    class HttpOperation : AsyncOperation
    {
        WebRequest request;
        internal byte[] bytes = new byte[0];
        internal string error;

        internal HttpOperation(string url, string method, byte[] body)
        {
            try
            {
                request = WebRequest.Create(url);
                request.Method = method;
            }
            catch (Exception e)
            {
                Finish(e.Message);
                return;
            }
            ThreadPool.QueueUserWorkItem(state => Run(body));
        }

        void Run(byte[] body)
        {
            try
            {
                if (body != null)
                {
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                }
                using (WebResponse response = request.GetResponse())
                    Read(response);
                progress = 1;
                Finish(null);
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response == null)
                {
                    Finish(e.Message);
                    return;
                }
                string status = (int)response.StatusCode + " " + response.StatusDescription;
                using (response)
                    Read(response);
                Finish(status);
            }
            catch (Exception e)
            {
                Finish(e.Message);
            }
        }

        void Read(WebResponse response)
        {
            long length = response.ContentLength;
            MemoryStream received = new MemoryStream();
            using (Stream stream = response.GetResponseStream())
            {
                byte[] buffer = new byte[8192];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    received.Write(buffer, 0, count);
                    if (length > 0)
                        progress = (float)received.Length / length;
                }
            }
            bytes = received.ToArray();
        }

        void Finish(string failure)
        {
            error = failure;
            isDone = true;
        }

        internal void Abort()
        {
            if (request != null)
                request.Abort();
        }
    }

    /// <summary>
    /// Starts a GET when made.
    /// </summary>
    public class WWW : IDisposable
    {
        readonly HttpOperation operation;

        public WWW(string url)
        {
            operation = new HttpOperation(url, "GET", null);
        }

        public bool isDone => operation.isDone;

        public float progress => operation.progress;

        public string error => isDone ? operation.error : null;

        public byte[] bytes => isDone ? operation.bytes : new byte[0];

        public string text => Encoding.UTF8.GetString(bytes);

        public int size => bytes.Length;

        public AssetBundle assetBundle => null;

        public void Dispose()
        {
            operation.Abort();
        }
    }

    public class AssetBundle : Object
    {
        public Object mainAsset { get; private set; }

        public void Unload(bool unloadAllLoadedObjects)
        {
            // The flag is ignored and only the bundle is marked destroyed; in Unity, true also
            // unloads the objects loaded from it.
            Destroy(this);
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; private set; }
    }

    public class WWWForm { }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        readonly string url;
        HttpOperation operation;

        public string method { get; set; }

        UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        /// <summary>
        /// The stand-in's form has no fields, so the body is empty.
        /// </summary>
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, "POST");
        }

        public AsyncOperation Send()
        {
            operation = new HttpOperation(url, method, new byte[0]);
            return operation;
        }

        public string error => operation != null && operation.isDone ? operation.error : null;

        public void Dispose()
        {
            if (operation != null)
                operation.Abort();
        }
    }
}
