// Stand-in for Unity's web requests (UnityEngine.Networking.UnityWebRequest, UnityEngine.WWW and
// WWWForm), doing real HTTP with HttpClient. The game's servers are not on this machine: when the
// environment variable SOLITAIRE_SERVER is set (e.g. http://127.0.0.1:8931), every URL the code
// asks for is sent there instead, whatever its host, keeping the path and query (the server
// stand-in under stubs/Server answers it); without it every request fails as offline. A request
// completes within the frame that sends it, so runs stay repeatable.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Networking.UnityWebRequest request;
        public WWW(string url) : this(url, null) { }
        public WWW(string url, WWWForm form)
        {
            request = form == null ? Networking.UnityWebRequest.Get(url) : Networking.UnityWebRequest.Post(url, form);
            request.SendWebRequest();
        }
        public override bool keepWaiting => !request.isDone;
        public bool isDone => request.isDone;
        public string error => request.error;
        public string text => request.downloadHandler.text;
        public void Dispose() => request.Dispose();
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public string url { get; private set; }
        public string method { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        WWWForm form;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri, method = "GET" };
        public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest { url = uri, method = "POST", form = form };

        /// <summary>Where the request really goes: the server stand-in, or nowhere (offline).</summary>
        internal static string Redirect(string uri)
        {
            string server = Environment.GetEnvironmentVariable("SOLITAIRE_SERVER");
            if (string.IsNullOrEmpty(server)) return null;
            Uri u = new Uri(uri);
            return server.TrimEnd('/') + u.PathAndQuery;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string target = Redirect(url);
            if (target == null)
            {
                result = Result.ConnectionError;
                error = "Cannot resolve destination host";
            }
            else
            {
                try
                {
                    HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), target);
                    if (form != null) msg.Content = new FormUrlEncodedContent(form.fields);
                    using (HttpResponseMessage resp = client.Send(msg))
                    {
                        responseCode = (long)resp.StatusCode;
                        downloadHandler.text = resp.Content.ReadAsStringAsync().Result;
                        if (resp.IsSuccessStatusCode) result = Result.Success;
                        else
                        {
                            result = Result.ProtocolError;
                            error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = e.Message;
                }
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose() { }
    }
}
