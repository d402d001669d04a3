/*
 * Runs a queue of HTTP file downloads through UnityWebRequest, writing each file to a temporary
 * file beside its target and resuming with a Range header when that temporary file already holds
 * bytes. The downloader keeps a list of handlers that start as Pending. NotifyNextTaskWorking
 * promotes the first Pending handler to Downloading while fewer than the concurrency limit are
 * Downloading; it runs when a task is added, when a handler completes, and whenever status is
 * polled. Each handler streams received chunks to disk, then checks the size, optionally verifies
 * the MD5 on a worker task, and moves the temporary file to its final path. A failed MD5 check
 * requeues the task as Pending up to a retry limit, and it restarts only when something else calls
 * NotifyNextTaskWorking, such as status polling. Every constructed downloader joins
 * ms_instanceList, so two of them cannot take the same local path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Scripting;

namespace FENNOREX.Network
{
    public class HttpDownloaderByUnityWebRequest : HttpDownloader
    {
        /// <summary>
        /// Holds every task ever started, including finished and failed ones, until Dispose, and
        /// doubles as the lock for all access in this class; a finished path therefore still counts
        /// in HasTask.
        /// </summary>
        private List<DownloadHandler> m_downloadHandlerList = new List<DownloadHandler>();

        /// <summary>
        /// Default receive buffer of 1 MiB per task, replaced only by a positive constructor
        /// argument.
        /// </summary>
        private readonly int m_receiveBufferSize = 1024 * 1024;
        /// <summary>
        /// Upper bound on handlers in the Downloading state at once; Checking handlers do not count
        /// against it.
        /// </summary>
        private readonly int m_concurrentCount = 2;

        /// <summary>
        /// Non-positive arguments keep the defaults, so (0, -1) yields 2 concurrent tasks and a
        /// 1048576-byte buffer.
        /// </summary>
        public HttpDownloaderByUnityWebRequest(int concurrentCount, int receiveBufferSize = -1)
        {
            if (concurrentCount > 0)
            {
                m_concurrentCount = concurrentCount;
            }

            if (receiveBufferSize > 0)
            {
                m_receiveBufferSize = receiveBufferSize;
            }

            lock (ms_instanceList)
            {
                ms_instanceList.Add(this);
            }

            if (enableLog)
            {
                Debug.Log(string.Format("[HttpDownloaderByUnityWebRequest]Construct with paramters({0}, {1}).", m_concurrentCount, m_receiveBufferSize));
            }
        }

        /// <summary>
        /// Each handler's Dispose releases its request, file stream and MD5 task before the
        /// downloader leaves the shared instance list.
        /// </summary>
        public override void Dispose()
        {
            if (enableLog)
            {
                Debug.Log("[HttpDownloaderByUnityWebRequest]Dispose");
            }

            foreach (var downloadHandler in m_downloadHandlerList)
            {
                downloadHandler.Dispose();
            }

            m_downloadHandlerList.Clear();

            lock (ms_instanceList)
            {
                ms_instanceList.Remove(this);
            }
        }

        public override string GetDebugInfo()
        {
            string debugInfo = string.Empty;
            // The first line reads as successful count over total count; GetTaskListInStatus polls
            // every handler, so building this text can also start Pending tasks.
            debugInfo += string.Format("{0} / {1}\n", GetTaskListInStatus(DownloadStatus.Success).Count(), m_downloadHandlerList.Count);
            lock (m_downloadHandlerList)
            {
                foreach (var item in m_downloadHandlerList)
                {
                    switch (item.status)
                    {
                        case DownloadStatus.Downloading:
                            {
                                var fileName = Path.GetFileName(item.localPath);
                                debugInfo += string.Format(" ==== {0}:{1} / {2} \n", fileName, item.downloadedBytes, item.expectedBytes);
                            }

                            break;
                    }
                }
            }

            debugInfo += "\n\n";
            return debugInfo;
        }

        /// <summary>
        /// Rejects a path that any registered downloader still holds, by exact string match.
        /// Returning true means the task is queued, not that it has started, because the
        /// concurrency limit may hold it as Pending.
        /// </summary>
        public override bool StartTask(string localPath, string remoteUrl, string expectedMD5, long expectedBytes)
        {
            lock (ms_instanceList)
            {
                if (ms_instanceList.Any(x => x.HasTask(localPath)))
                {
                    Debug.LogError("[HttpDownloaderByUnityWebRequest]Existed task for file: " + localPath + ".");
                    return false;
                }
            }

            if (enableLog)
            {
                Debug.Log(string.Format("[HttpDownloaderByUnityWebRequest]Start Task({0}, {1}, {2}, {3}).", localPath, remoteUrl, expectedMD5, expectedBytes));
            }

            // Each task gets its own preallocated buffer of m_receiveBufferSize bytes, which Unity
            // reuses for every chunk.
            var downloadHandler = new DownloadHandler(localPath, remoteUrl, expectedMD5, expectedBytes, new byte[m_receiveBufferSize]);
            // Completion frees a concurrency slot, so the handler reports back here to let the
            // next Pending task start.
            downloadHandler.OnDownloadingComplete += OnDownloadingComplete;

            lock (m_downloadHandlerList)
            {
                m_downloadHandlerList.Add(downloadHandler);
            }

            NotifyNextTaskWorking();

            return true;
        }

        private void OnDownloadingComplete(DownloadHandler handler)
        {
            NotifyNextTaskWorking();
        }

        /// <summary>
        /// Starts at most one task per call, in list order. For example, with a limit of 2, one
        /// task Downloading and three Pending, only the first Pending task starts. StartWork can
        /// finish synchronously and call back into this method; the lock is reentrant on the same
        /// thread, so a chain of already-complete files can start one after another.
        /// </summary>
        private void NotifyNextTaskWorking()
        {
            lock (m_downloadHandlerList)
            {
                var workingCount = m_downloadHandlerList.Count(x => x.status == DownloadStatus.Downloading);
                if (workingCount >= m_concurrentCount)
                {
                    return;
                }

                var handler = m_downloadHandlerList.Find(x => x.status == DownloadStatus.Pending);
                if (handler == null)
                {
                    return;
                }

                // Status must be Downloading before StartWork, because OnComplete finalizes only
                // Downloading handlers, including the shortcut for an already complete temp file.
                handler.status = DownloadStatus.Downloading;
                handler.StartWork();
            }
        }

        private DownloadHandler QueryHandler(string localPath)
        {
            lock (m_downloadHandlerList)
            {
                // Returns the first handler whose path equals localPath with an ordinal
                // comparison, or null.
                return m_downloadHandlerList.Find(x => x.localPath.Equals(localPath));
            }
        }

        public override bool HasTask(string localPath)
        {
            return QueryHandler(localPath) != null;
        }

        /// <summary>
        /// Unknown means that no handler exists for this path; for a known path the status is
        /// polled, with its side effects.
        /// </summary>
        public override DownloadStatus GetTaskStatus(string localPath)
        {
            var handler = QueryHandler(localPath);
            if (handler == null)
            {
                return DownloadStatus.Unknown;
            }

            return GetTaskStatus(handler);
        }

        /// <summary>
        /// Refreshing from the request before reading the status lets callers that poll status also
        /// apply request errors and restart a task requeued as Pending by a failed MD5 check.
        /// </summary>
        private DownloadStatus GetTaskStatus(DownloadHandler downloadHandler)
        {
            // Applies request errors first, then gives any Pending task a chance to start before
            // the status is read.
            downloadHandler.CheckStatus();
            NotifyNextTaskWorking();
            return downloadHandler.status;
        }

        public override long GetTaskDownloadedBytes(string localPath)
        {
            var handler = QueryHandler(localPath);
            if (handler == null)
            {
                // An unknown path reports 0 rather than failing.
                return 0;
            }

            return handler.downloadedBytes;
        }

        public override long GetTaskExpectedBytes(string localPath)
        {
            var handler = QueryHandler(localPath);
            if (handler == null)
            {
                return 0;
            }

            return handler.expectedBytes;
        }

        public override long GetAllTasksDownloadedBytes()
        {
            lock (m_downloadHandlerList)
            {
                // Includes bytes of finished, failed and requeued tasks, since handlers are never
                // removed.
                return m_downloadHandlerList.Sum(x => x.downloadedBytes);
            }
        }

        public override long GetAllTasksExpectedBytes()
        {
            lock (m_downloadHandlerList)
            {
                return m_downloadHandlerList.Sum(x => x.expectedBytes);
            }
        }

        public override bool IsAllTasksCompleted()
        {
            lock (m_downloadHandlerList)
            {
                // Relies on enum order, so Success, Failed, Cancelled and Timeout all count as
                // complete; an empty list gives true.
                return m_downloadHandlerList.All(x => GetTaskStatus(x) >= DownloadStatus.Success);
            }
        }

        public override List<string> GetTaskListInStatus(DownloadStatus status)
        {
            lock (m_downloadHandlerList)
            {
                // Paths come back in start order; the status is polled for every handler while the
                // lock is held.
                return m_downloadHandlerList.Where(x => GetTaskStatus(x) == status).Select(y => y.localPath).ToList();
            }
        }
    }

    /// <summary>
    /// Per-task Unity download handler that appends received bytes to a temporary file, then
    /// finalizes or verifies the file and reports completion to its owner.
    /// </summary>
    class DownloadHandler : DownloadHandlerScript
    {
        public readonly string localPath;
        public readonly string remoteUrl;
        public readonly string expectedMD5;
        private FileStream m_fileStream;
        /// <summary>
        /// Set in StartWork as localPath, then the expected MD5, then ".tmp"; for example "a.bin"
        /// with MD5 "abc" becomes "a.bin.abc.tmp".
        /// </summary>
        private string m_tmpFilePath = string.Empty;

        private UnityWebRequest m_request;
        private Task m_checkMD5Task;
        /// <summary>
        /// Counts failed MD5 checks and is compared with FAILED_RETRY_COUNT.
        /// </summary>
        private int m_checkingCount = 0;

        /// <summary>
        /// Because the count is post-incremented, the first and second mismatches requeue as
        /// Pending and the third marks Failed, so a file is downloaded at most three times.
        /// </summary>
        const int FAILED_RETRY_COUNT = 2;

        /// <summary>
        /// Written by the downloader, by this handler and by the MD5 worker thread.
        /// </summary>
        public DownloadStatus status { get; set; }
        public long downloadedBytes { get; private set; }
        public long expectedBytes { get; private set; }

        /// <summary>
        /// Invoked at the end of OnComplete on every path, including failures and the start of an
        /// MD5 check.
        /// </summary>
        public System.Action<DownloadHandler> OnDownloadingComplete;


        /// <summary>
        /// The buffer goes to DownloadHandlerScript as a preallocated receive buffer, so
        /// ReceiveData gets chunks of at most its length.
        /// </summary>
        public DownloadHandler(string localPath, string remoteUrl, string expectedMd5, long expectedBytes, byte[] buffer)
            : base(buffer)
        {
            this.localPath = localPath;
            this.remoteUrl = remoteUrl;
            this.expectedMD5 = expectedMd5;
            this.expectedBytes = expectedBytes;
            this.status = DownloadStatus.Pending;
        }

        public override void Dispose()
        {
            if (m_request != null)
            {
                m_request.Dispose();
                m_request = null;
            }

            if (m_fileStream != null)
            {
                m_fileStream.Dispose();
                m_fileStream = null;
            }

            if (m_checkMD5Task != null)
            {
                m_checkMD5Task.Dispose();
                m_checkMD5Task = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Opens or resumes the temporary file, then sends a GET request with this object as its
        /// download handler, unless the temp file is already full size.
        /// </summary>
        public void StartWork()
        {
            if (HttpDownloader.enableLog)
            {
                Debug.Log("[HttpDownloaderByUnityWebRequest]Start work for file: " + remoteUrl);
            }

            // Putting the expected MD5 in the name ties a partial file to one expected content.
            m_tmpFilePath = localPath + "." + expectedMD5 + ".tmp";

            // OpenOrCreate plus seeking to the end keeps bytes from an earlier attempt and appends
            // new data, so downloadedBytes starts at the existing length.
            m_fileStream = new FileStream(m_tmpFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
            m_fileStream.Seek(0, SeekOrigin.End);
            downloadedBytes = m_fileStream.Length;

            // A temp file already at or past the expected size goes straight to verification; an
            // expectedBytes of 0 or less means the size is unknown, and the request is always
            // sent.
            if (expectedBytes > 0 && downloadedBytes >= expectedBytes)
            {
                OnComplete();
                return;
            }

            m_request = new UnityWebRequest(remoteUrl, UnityWebRequest.kHttpVerbGET, this, null);
            // The handler is owned and disposed by the downloader's list, so disposing the request
            // must leave it alive.
            m_request.disposeDownloadHandlerOnDispose = false;

            if (downloadedBytes > 0)
            {
                // Resumes after the bytes already on disk; with 5000 bytes present, the header is
                // "bytes=5000-".
                m_request.SetRequestHeader("Range", string.Format("bytes={0}-", downloadedBytes));
            }

            if (HttpDownloader.enableLog)
            {
                Debug.Log(string.Format("[HttpDownloaderByUnityWebRequest]Send web request for file({0}) with range begin({1})", remoteUrl, downloadedBytes));
            }

            var request = m_request.SendWebRequest();
            // A missing async operation is treated as a send failure, and the task completes as
            // Failed at once.
            if (request == null)
            {
                Debug.LogError(string.Format("[HttpDownloaderByUnityWebRequest]Failed to send web request for file({0}) with result({1})", remoteUrl, m_request.result));
                status = DownloadStatus.Failed;
                OnComplete();
            }
        }

        /// <summary>
        /// Polled through the downloader. Connection, data-processing and protocol errors mark the
        /// task Failed and complete it. Any other result is left alone, as is the case where no
        /// request is live, either not yet started or already completed.
        /// </summary>
        public void CheckStatus()
        {
            if (m_request == null)
            {
                return;
            }

            switch (m_request.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                case UnityWebRequest.Result.ProtocolError:
                    status = DownloadStatus.Failed;
                    Debug.LogError(string.Format("[HttpDownloaderByUnityWebRequest]Check status for file({0}) with error result:{1},{2}", localPath, m_request.result, m_request.error));
                    OnComplete();
                    break;
            }
        }

        [Preserve]
        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            if (HttpDownloader.enableLog)
            {
                Debug.Log(string.Format("[HttpDownloaderByUnityWebRequest]Receive ({0}/{1}) data for file: {2}", dataLength, data?.Length, localPath));
            }
    
            if (data != null && dataLength > 0)
            {
                m_fileStream.Write(data, 0, dataLength);
                downloadedBytes += dataLength;
            }

            return base.ReceiveData(data, dataLength);
        }

        [Preserve]
        protected override void CompleteContent()
        {
            if (HttpDownloader.enableLog)
            {
                Debug.Log("[HttpDownloaderByUnityWebRequest]CompleteContent for file: " + localPath);
            }

            switch (m_request.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                case UnityWebRequest.Result.ProtocolError:
                    status = DownloadStatus.Failed;
                    Debug.LogError(string.Format("[HttpDownloaderByUnityWebRequest]CompleteContent for file({0}) with error result:{1},{2}", localPath, m_request.result, m_request.error));
                    break;
            }

            OnComplete();
            base.CompleteContent();
        }

        private void OnComplete()
        {
            if (HttpDownloader.enableLog)
            {
                Debug.Log("[HttpDownloaderByUnityWebRequest]OnFinished for file: " + localPath);
            }

            // The file stream must be closed before the temp file is hashed, moved or deleted.
            m_request?.Dispose();
            m_request = null;
            m_fileStream?.Dispose();
            m_fileStream = null;

            // Only a handler still Downloading is finalized; a Failed one keeps its temp file, so
            // a later StartWork for that file can resume from the bytes already on disk.
            if (status == DownloadStatus.Downloading)
            {
                // A size mismatch discards the temp file; for example, 999 bytes received against
                // 1000 expected marks the task Failed and deletes the partial data.
                if (expectedBytes > 0 && downloadedBytes != expectedBytes)
                {
                    status = DownloadStatus.Failed;

                    File.Delete(m_tmpFilePath);
                    Debug.LogError(string.Format("[HttpDownloaderByUnityWebRequest]Unmatched file size({0} / {1}) for file({2})", downloadedBytes, expectedBytes, remoteUrl));
                }
                else if (!string.IsNullOrEmpty(expectedMD5))
                {
                    status = DownloadStatus.Checking;
                    // The hash runs on a thread-pool task, so the completion callback below fires
                    // while the task is still Checking, and the concurrency slot frees before
                    // verification ends.
                    m_checkMD5Task = Task.Factory.StartNew(CheckMD5Action, this);
                }
                else
                {
                    File.Move(m_tmpFilePath, localPath);
                    status = DownloadStatus.Success;
                }
            }

            if (OnDownloadingComplete != null)
            {
                OnDownloadingComplete(this);
            }
        }

        /// <summary>
        /// Compares a lowercase hex hash with expectedMD5 using an exact, case-sensitive match, so
        /// the expected value must be lowercase hex to succeed. A missing temp file hashes to an
        /// empty string and counts as a mismatch.
        /// </summary>
        private static void CheckMD5Action(object param)
        {
            var dh = param as DownloadHandler;
            if (dh == null)
            {
                Debug.LogError("[HttpDownloaderByUnityWebRequest]Invalid parameter!");
                return;
            }

            if (HttpDownloader.enableLog)
            {
                Debug.Log("[HttpDownloaderByUnityWebRequest]Start check MD5 for task:" + dh.remoteUrl + ".");
            }

            var actualMD5 = MD5Helper.GetFileMD5(dh.m_tmpFilePath);
            if (!actualMD5.Equals(dh.expectedMD5))
            {
                Debug.LogError("[HttpDownloaderByUnityWebRequest]Error md5 for " + dh.remoteUrl + ", expected MD5(" + dh.expectedMD5 + "), actual MD5(" + actualMD5 + ")");

                if (HttpDownloader.enableLog)
                {
                    if (File.Exists(dh.m_tmpFilePath))
                    {
                        // With logging enabled, the bad file is kept under a time-suffixed name
                        // such as "a.bin.abc.tmp@14_03_22"; otherwise it is deleted. Either way,
                        // the next StartWork begins from zero bytes.
                        File.Move(dh.m_tmpFilePath, dh.m_tmpFilePath + "@" + System.DateTime.Now.ToString("HH_mm_ss"));
                    }
                }
                else
                {
                    if (File.Exists(dh.m_tmpFilePath))
                    {
                        File.Delete(dh.m_tmpFilePath);
                    }
                }

                // Pending puts the task back in the queue; it restarts only when
                // NotifyNextTaskWorking next runs.
                dh.status = (dh.m_checkingCount++ < FAILED_RETRY_COUNT) ? DownloadStatus.Pending : DownloadStatus.Failed;
                return;
            }

            if (HttpDownloader.enableLog)
            {
                Debug.Log("[HttpDownloaderByUnityWebRequest]Finish check MD5 for task:" + dh.remoteUrl + ".");
            }

            File.Move(dh.m_tmpFilePath, dh.localPath);

            dh.status = DownloadStatus.Success;
        }
    }
}
