// Stand-in for UnityEngine.Networking's UnityWebRequest, UnityWebRequestAsyncOperation and UnityWebRequestTexture:
// real HTTP through System.Net.Http.HttpClient. SendWebRequest starts the transfer on a thread-pool task; the game's
// main thread only polls isDone (or yields the operation), so no game code runs off the main thread.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, PooledConnectionIdleTimeout = TimeSpan.FromSeconds(5) })
        {
            Timeout = Timeout.InfiniteTimeSpan,
        };

        // What the transfer produced; published once, when it ends.
        private sealed class Result
        {
            public long responseCode;
            public string error;
            public bool networkError;
            public bool httpError;
        }

        // Requests sent and not yet finished, for a stepped (non-real-time) loop that must let transfers finish.
        private static readonly object doneSignal = new object();
        /// <summary>
        /// These counters have no counterpart in Unity; finished only grows, so WaitForAnyDone can
        /// tell a new completion from an earlier one by comparing counts.
        /// </summary>
        private static int pending;
        private static long finished;

        private readonly CancellationTokenSource abort = new CancellationTokenSource();
        private Result result;
        private UnityWebRequestAsyncOperation operation;
        private bool disposed;
        internal byte[] body;
        internal string bodyContentType;

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public Uri uri
        {
            get { Uri u; return Uri.TryCreate(url, UriKind.Absolute, out u) ? u : null; }
            set { url = value == null ? null : value.AbsoluteUri; }
        }

        public bool isDone { get { return Volatile.Read(ref result) != null; } }
        public bool isNetworkError { get { Result r = Volatile.Read(ref result); return r != null && r.networkError; } }
        public bool isHttpError { get { Result r = Volatile.Read(ref result); return r != null && r.httpError; } }
        public string error { get { Result r = Volatile.Read(ref result); return r == null ? null : r.error; } }
        public long responseCode { get { Result r = Volatile.Read(ref result); return r == null ? -1 : r.responseCode; } }

        /// <summary>Number of requests sent and not finished yet.</summary>
        public static int PendingRequests { get { return Volatile.Read(ref pending); } }

        /// <summary>
        /// Blocks until some request in flight finishes or the timeout passes; false when none is in flight or none
        /// finished in time. For a loop stepped without real time (EngineLoop.Realtime false).
        /// </summary>
        public static bool WaitForAnyDone(int millisecondsTimeout)
        {
            lock (doneSignal)
            {
                long before = finished;
                long deadline = Environment.TickCount64 + millisecondsTimeout;
                while (finished == before)
                {
                    long left = deadline - Environment.TickCount64;
                    if (pending == 0 || left <= 0)
                        return false;
                    Monitor.Wait(doneSignal, (int)left);
                }
                return true;
            }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer());
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer());
            if (formData != null)
            {
                request.body = formData.data;
                request.bodyContentType = formData.headers["Content-Type"];
            }
            return request;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent; a request can be sent only once");
            operation = new UnityWebRequestAsyncOperation(this);
            if (downloadHandler != null)
                downloadHandler.sourceUrl = url;
            lock (doneSignal)
                pending++;
            Task.Run(Transfer);
            return operation;
        }

        public void Abort()
        {
            if (operation != null && !isDone)
                abort.Cancel();
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
                downloadHandler.Dispose();
        }

        private async Task Transfer()
        {
            Result r = new Result();
            CancellationTokenSource limit = null;
            try
            {
                Uri target = uri;
                // Only http and https are sent here; a file URL, which Unity reads from disk, ends
                // as a network error with a host-resolution message.
                if (target == null || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
                {
                    r.networkError = true;
                    r.error = "Cannot resolve destination host";
                    return;
                }
                limit = CancellationTokenSource.CreateLinkedTokenSource(abort.Token);
                if (timeout > 0)
                    limit.CancelAfter(TimeSpan.FromSeconds(timeout));
                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), target))
                {
                    if (body != null)
                    {
                        message.Content = new ByteArrayContent(body);
                        if (bodyContentType != null)
                            message.Content.Headers.TryAddWithoutValidation("Content-Type", bodyContentType);
                    }
                    using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseContentRead, limit.Token))
                    {
                        byte[] data = await response.Content.ReadAsByteArrayAsync(limit.Token);
                        r.responseCode = (long)response.StatusCode;
                        if (downloadHandler != null)
                            downloadHandler.Receive(data);
                        if (r.responseCode >= 400)
                        {
                            r.httpError = true;
                            r.error = "HTTP/1.1 " + r.responseCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                r.networkError = true;
                r.error = abort.IsCancellationRequested ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException e)
            {
                r.networkError = true;
                switch (e.HttpRequestError)
                {
                    case HttpRequestError.ConnectionError: r.error = "Cannot connect to destination host"; break;
                    case HttpRequestError.NameResolutionError: r.error = "Cannot resolve destination host"; break;
                    case HttpRequestError.SecureConnectionError: r.error = "Unable to complete SSL connection"; break;
                    default: r.error = "Received no data in response"; break;
                }
            }
            catch (Exception e)
            {
                r.networkError = true;
                r.error = "Unknown Error: " + e.Message;
            }
            finally
            {
                if (limit != null)
                    limit.Dispose();
                Volatile.Write(ref result, r);
                lock (doneSignal)
                {
                    pending--;
                    finished++;
                    Monitor.PulseAll(doneSignal);
                }
            }
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; private set; }
        public override bool isDone { get { return webRequest.isDone; } }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture());
        }

        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            // The readable flag goes to a DownloadHandlerTexture constructor that ignores it, so
            // both overloads make the same texture; in Unity, a non-readable texture's raw data is
            // not accessible to scripts.
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable));
        }
    }
}
