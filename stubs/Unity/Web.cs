// Stand-in for UnityEngine.Networking: UnityWebRequest does real HTTP off the frame loop and
// completes on it. When the environment variable GAME_WEB_STANDIN holds a base URL (such as
// http://127.0.0.1:5180), every request goes there instead, with its path and query unchanged and
// the original host in the header X-Original-Host, so that the stand-in web servers can tell the
// services apart. Without it, requests go to the address the code names.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using StandIn;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];

        public string text => Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>A texture of the PNG's size; the pixels are not decoded.</summary>
        public Texture2D texture
        {
            get
            {
                bool png = data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
                return png ? new Texture2D(BigEndian(16), BigEndian(20)) : new Texture2D(8, 8);
            }
        }

        private int BigEndian(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
    }

    public class UploadHandlerRaw
    {
        internal readonly byte[] data;

        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress, Success, ConnectionError, ProtocolError, DataProcessingError
        }

        /// <summary>
        /// A request that gets no answer fails after 20 seconds. In Unity a request has no timeout
        /// unless its timeout property is set.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; }
        public string method { get; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandlerRaw uploadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            HttpRequestMessage message;
            try
            {
                message = BuildMessage();
            }
            catch (Exception e)
            {
                Finish(operation, Result.ConnectionError, 0, null, e.Message);
                return operation;
            }
            Interlocked.Increment(ref Engine.InFlight);
            client.SendAsync(message).ContinueWith(task =>
            {
                try
                {
                    if (task.IsFaulted || task.IsCanceled)
                    {
                        string reason = task.Exception?.GetBaseException().Message ?? "Request timeout";
                        Engine.Post(() => Finish(operation, Result.ConnectionError, 0, null, "Cannot connect to destination host: " + reason));
                        return;
                    }
                    HttpResponseMessage response = task.Result;
                    byte[] body = response.Content.ReadAsByteArrayAsync().Result;
                    int status = (int)response.StatusCode;
                    bool ok = status >= 200 && status < 300;
                    Engine.Post(() => Finish(operation, ok ? Result.Success : Result.ProtocolError, status, body, ok ? null : "HTTP/1.1 " + status + " " + response.ReasonPhrase));
                }
                finally
                {
                    Interlocked.Decrement(ref Engine.InFlight);
                }
            });
            return operation;
        }

        private HttpRequestMessage BuildMessage()
        {
            var target = new Uri(url);
            var message = new HttpRequestMessage(new HttpMethod(method), target);
            string standIn = Environment.GetEnvironmentVariable("GAME_WEB_STANDIN");
            if (!string.IsNullOrEmpty(standIn))
            {
                message.RequestUri = new Uri(standIn.TrimEnd('/') + target.PathAndQuery);
                message.Headers.Add("X-Original-Host", target.IsDefaultPort ? target.Host : target.Host + ":" + target.Port);
            }
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
            }
            foreach (KeyValuePair<string, string> header in headers)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                {
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private void Finish(UnityWebRequestAsyncOperation operation, Result outcome, int status, byte[] body, string failure)
        {
            result = outcome;
            error = failure;
            if (downloadHandler != null && body != null)
            {
                downloadHandler.data = body;
            }
            operation.Complete();
        }

        /// <summary>
        /// Dispose does nothing in this stub, while in Unity it releases the request and, by
        /// default, its download and upload handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }
}
