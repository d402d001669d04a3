// Unity engine stand-in: UnityWebRequest and download handlers, handing on to HttpClient (redirects not followed).
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";

        /// <summary>
        /// Redirects are not followed: a 3xx answer ends as a ProtocolError. Unity follows
        /// redirects by default, up to redirectLimit.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly HttpRequestMessage message;
        readonly DownloadHandler handler;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation;
        bool disposed;

        /// <summary>
        /// The uploadHandler is ignored, so no request body is sent. In Unity, the upload handler's
        /// data is sent as the body.
        /// </summary>
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            message = new HttpRequestMessage(new HttpMethod(method), url);
            handler = downloadHandler;
        }

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public void SetRequestHeader(string name, string value) => message.Headers.TryAddWithoutValidation(name, value);

        /// <summary>Sends on a worker; data and completion reach the handler during frames (Player.Post).</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            operation = new UnityWebRequestAsyncOperation();
            Task.Run(Send);
            return operation;
        }

        async Task Send()
        {
            try
            {
                using (var response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Player.Post(() => Complete(Result.ProtocolError, $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}"));
                        return;
                    }
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        var size = handler?.buffer?.Length ?? 65536;
                        while (true)
                        {
                            var chunk = new byte[size];
                            var read = await stream.ReadAsync(chunk, 0, size, cancel.Token);
                            if (read == 0) break;
                            Player.Post(() => Deliver(chunk, read));
                        }
                    }
                }
                Player.Post(() => Complete(Result.Success, null));
            }
            catch (Exception e)
            {
                Player.Post(() => Complete(Result.ConnectionError, e.Message));
            }
        }

        void Deliver(byte[] chunk, int length)
        {
            if (disposed || operation.isDone || handler == null) return;
            var data = chunk;
            if (handler.buffer != null)
            {
                data = handler.buffer;
                Buffer.BlockCopy(chunk, 0, data, 0, length);
            }
            if (!handler.Receive(data, length))
            {
                cancel.Cancel();
                Complete(Result.DataProcessingError, "Download handler stopped the download");
            }
        }

        void Complete(Result value, string text)
        {
            if (disposed || operation.isDone) return;
            result = value;
            error = text;
            handler?.Complete();
            operation.SetDone();
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            cancel.Cancel();
            if (disposeDownloadHandlerOnDispose) handler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] buffer;

        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;

        protected virtual void CompleteContent()
        {
        }

        public virtual void Dispose()
        {
        }

        internal bool Receive(byte[] data, int dataLength) => ReceiveData(data, dataLength);

        internal void Complete() => CompleteContent();
    }

    public class DownloadHandlerScript : DownloadHandler
    {
        public DownloadHandlerScript(byte[] preallocatedBuffer) => buffer = preallocatedBuffer;
    }

    public class UploadHandler
    {
    }
}
