// Stand-in for Unity's asset bundles, WWW, UnityWebRequest and Ping: file: and loopback http(s) URLs are fetched for real (on the next frame), anything else fails as with no network; bundles hold no assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;

namespace UnityEngine
{
    internal static class WebFetch
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        internal sealed class Result
        {
            public byte[] data = new byte[0];
            public long code;
            public string error;
            public bool networkError;
        }

        internal static Result Get(string url, IDictionary<string, string> headers = null)
        {
            Result r = new Result();
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                r.error = "Cannot resolve destination host";
                r.networkError = true;
            }
            else if (uri.IsFile)
            {
                if (File.Exists(uri.LocalPath))
                    r.data = File.ReadAllBytes(uri.LocalPath);
                else
                {
                    r.error = "Cannot connect to destination host";
                    r.networkError = true;
                }
            }
            else if ((uri.Scheme == "http" || uri.Scheme == "https") && uri.IsLoopback)
            {
                try
                {
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri);
                    foreach (KeyValuePair<string, string> h in headers ?? new Dictionary<string, string>())
                        request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using HttpResponseMessage response = client.Send(request);
                    r.code = (long)response.StatusCode;
                    r.data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (r.code >= 400)
                        r.error = "HTTP/1.1 " + r.code + " " + response.ReasonPhrase;
                }
                catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
                {
                    r.error = "Cannot connect to destination host";
                    r.networkError = true;
                }
            }
            else
            {
                r.error = "Cannot resolve destination host";
                r.networkError = true;
            }
            return r;
        }

        internal static string FileName(string url)
            => Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? Path.GetFileName(uri.LocalPath) : Path.GetFileName(url);
    }

    public class AssetBundle : Object
    {
        private AssetBundle() { }

        internal static AssetBundle Named(string name) => new AssetBundle { name = name };
        public T LoadAsset<T>(string name) where T : Object => null;
        public T[] LoadAllAssets<T>() where T : Object => new T[0];
        public string[] GetAllScenePaths() => new string[0];
        public bool Contains(string name) => false;
        public void Unload(bool unloadAllLoadedObjects) => DestroyImmediate(this);
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly AsyncOperation operation = new AsyncOperation();
        private WebFetch.Result result = new WebFetch.Result();

        public WWW(string url)
        {
            this.url = url;
            operation.Begin(() => result = WebFetch.Get(url));
        }

        /// <summary>
        /// Ignores version and caches nothing; Unity keeps a downloaded bundle and reuses it for
        /// the same version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        public override bool keepWaiting => !isDone;
        public string url { get; }
        public bool isDone => operation.isDone;
        public float progress => operation.progress;
        public string error => isDone ? result.error : null;
        public byte[] bytes => result.data;
        public string text => System.Text.Encoding.UTF8.GetString(result.data).TrimStart('\uFEFF');
        public AssetBundle assetBundle => isDone && error == null ? AssetBundle.Named(WebFetch.FileName(url)) : null;
        public void Dispose() { }
    }

    public sealed class Ping
    {
        public Ping(string address)
        {
            ip = address;
            // Only a loopback literal ever finishes; any other address stays not done with time
            // -1, where Unity sends an echo request and finishes on the reply.
            isDone = IPAddress.TryParse(address, out IPAddress a) && IPAddress.IsLoopback(a);
            time = isDone ? 0 : -1;
        }

        public string ip { get; }
        public bool isDone { get; }
        public int time { get; }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data = new byte[0];
        public byte[] data => m_Data;
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public long responseCode { get; private set; }
        public string error { get; private set; }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation { webRequest = this };
            operation.Begin(() =>
            {
                // Only GET is fetched; any other method ends as a network error, where Unity would
                // send it.
                WebFetch.Result r = method == "GET" ? WebFetch.Get(url, headers) : new WebFetch.Result { error = "Unsupported method", networkError = true };
                responseCode = r.code;
                error = r.error;
                isNetworkError = r.networkError;
                if (downloadHandler != null)
                {
                    downloadHandler.m_Data = r.data;
                    downloadHandler.isDone = true;
                }
                isDone = true;
            });
            return operation;
        }

        public void Dispose() => downloadHandler?.Dispose();
    }
}
