/*
 * Queues file downloads for an HttpClient-based downloader. StartTask rejects a local path that
 * any live downloader already holds, records a DownloadTask, and hands it together with this
 * instance to TaskAction through a TaskFactory bound to one cancellation token. TaskAction moves
 * the task from Pending to Downloading and deletes any existing file at the path. It then calls
 * ContinuesDownload repeatedly, reading task.status after each call to decide whether to stop or
 * retry. The query methods read the same task list under its lock, so status and byte counts
 * written by worker threads can be polled from other threads, and Dispose cancels the token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace FENNOREX.Network
{
	/// <summary>
	/// 文件下载器(基于HttpClient实现)
	/// </summary>
	public partial class HttpDownloaderByHttpClient : HttpDownloader
    {
		/// <summary>
		/// 下载策略(用于区分蜂窝网络下是否下载).
		/// </summary>
		public DownloadPolicy downloadPolicy { get; set; }

		/// <summary>
		/// Runs once per process before the first use of the type, so its settings are
		/// process-wide. enableLog is read at that moment, so setting it later never produces the
		/// log line below.
		/// </summary>
		static HttpDownloaderByHttpClient()
        {
			// The delegate is appended to any existing callback and accepts a server certificate
			// only when the platform reported no SSL policy errors.
			ServicePointManager.ServerCertificateValidationCallback += (
				object sender,
				X509Certificate certificate,
				X509Chain chain,
				SslPolicyErrors sslPolicyErrors
			) => sslPolicyErrors == SslPolicyErrors.None;

			// Raises the per-host connection cap for every ServicePoint created after this, to
			// 512.
			ServicePointManager.DefaultConnectionLimit = MAX_CONNECTION_COUNT;
			if (enableLog)
            {
				Debug.Log(string.Format("[HttpDownloaderByHttpClient]Static construct with ServicePointManager.DefaultConnectionLimit = {0}.", MAX_CONNECTION_COUNT));
			}
		}

		/// <summary>
		/// 创建下载器实例
		/// </summary>
		/// <param name="policy">下载策略(用于区分蜂窝网络下是否下载)</param>
		/// <param name="concurrentCount">下载的并发数量</param>
		public HttpDownloaderByHttpClient(DownloadPolicy policy, int concurrentCount)
        {
			downloadPolicy = policy;

			// Clamps the requested count to 512, so 1000 gives 512 and 4 gives 4. The value is
			// reported in the construction log.
			int maxConcurrencyCount = Math.Min(concurrentCount, MAX_CONNECTION_COUNT);
			m_cancelSource = new CancellationTokenSource();
			// Every task from m_taskFactory is queued on this scheduler, which is constructed with
			// the argument 1.
			m_taskScheduler = new LimitedConcurrencyTaskScheduler(1);
			// Tasks started through this factory carry m_cancelSource.Token, so any StartNew made
			// after Cancel yields an already-cancelled task whose action never runs. LongRunning
			// and DenyChildAttach apply to every task the factory creates.
			m_taskFactory = new TaskFactory(
				m_cancelSource.Token,
				TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
				TaskContinuationOptions.None,
				m_taskScheduler
			);
			
			
			// Responses compressed with gzip or deflate are decoded transparently, and requests go
			// straight to the server, bypassing any system proxy.
			HttpClientHandler httpClientHandler = new HttpClientHandler
			{
				AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
				UseProxy = false,
			};
			m_httpClient = new HttpClient(httpClientHandler);

			// Each request made with this client fails after 20 seconds without completion.
			m_httpClient.Timeout = TimeSpan.FromSeconds(TIMEOUT_SECONDS);

			// Clears the default User-Agent values before adding the shared one, so exactly one
			// agent string is sent.
			m_httpClient.DefaultRequestHeaders.UserAgent.Clear();
			m_httpClient.DefaultRequestHeaders.Add("User-Agent", USER_AGENT);
			m_httpClient.DefaultRequestHeaders.Connection.Add("keep-alive");

			if (enableLog)
            {
				Debug.Log(string.Format("[HttpDownloaderByHttpClient]Create HttpClient with DefaultRequestHeaders({0}) and Timeout({1}s).", m_httpClient.DefaultRequestHeaders, m_httpClient.Timeout.TotalSeconds));
			}

			// Registering here is what makes this instance's tasks visible to the duplicate-path
			// check in StartTask on every downloader.
			lock (ms_instanceList)
            {
				ms_instanceList.Add(this);
			}
			if (enableLog)
			{
				Debug.Log(string.Format("[HttpDownloaderByHttpClient]Construct with paramters({0}, {1}), maxDegreeOfParallelism = {2}.",
					policy.ToString(),
					concurrentCount,
					maxConcurrencyCount));
			}
		}

        /// <summary>
        /// 销毁下载器实例
        /// </summary>
        public override void Dispose()
		{
			if (enableLog)
			{
				Debug.Log("[HttpDownloaderByHttpClient]Dispose");
			}

			// Removal under the lock makes a second Dispose return here without cancelling or
			// disposing again. It also hides this instance's tasks from later duplicate checks
			// before cancellation starts.
			lock (ms_instanceList)
			{
				if (!ms_instanceList.Remove(this))
				{
					return;
				}
			}

			// Cancel comes before Dispose because a disposed CancellationTokenSource can no longer
			// be cancelled; workers see the request through IsCancellationRequested.
			m_cancelSource.Cancel();
			m_cancelSource.Dispose();
			m_taskFactory = null;
			m_httpClient.Dispose();
			m_httpClient = null;
		}

		/// <summary>
		/// 获取调试信息
		/// </summary>
		public override string GetDebugInfo()
		{
			string ret = string.Empty;
			// Lists only tasks in Downloading, one "name : downloaded / expected" line each. With
			// no such task the result is an empty string.
			lock (m_downloadTaskList)
			{
				foreach (var downloadTask in m_downloadTaskList)
				{
					if (downloadTask.status == DownloadStatus.Downloading)
					{
						string fileName = Path.GetFileName(downloadTask.localPath);
						ret += string.Format("{0} : {1} / {2} \n", fileName, downloadTask.downloadedBytes, downloadTask.expectedBytes);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// 开始(新的)下载任务.
		/// </summary>
		/// <param name="localPath">本地存储路径</param>
		/// <param name="remoteUrl">服务器下载路径</param>
		/// <param name="expectedMD5">校验的MD5(忽略此参数通过传空字符串)</param>
		/// <param name="expectedBytes">校验的文件总大小(忽略此参数通过传0)</param>
		/// <returns>添加任务是否成功</returns>
		public override bool StartTask(string localPath, string remoteUrl, string expectedMD5, long expectedBytes)
		{
			// Holding the instance-list lock while each HasTask takes its own list lock checks the
			// path against every registered downloader, including this one.
			lock (ms_instanceList)
			{
				if (ms_instanceList.Any(x => x.HasTask(localPath)))
				{
					Debug.LogError("[HttpDownloaderByHttpClients]Existed task for file: " + localPath + ".");
					return false;
				}
			}

			if (enableLog)
			{
				Debug.Log(string.Format("[HttpDownloaderByHttpClient]Start Task({0}, {1}, {2}, {3}).", localPath, remoteUrl, expectedMD5, expectedBytes));
			}

			var task = new DownloadTask();
			task.localPath = localPath;
			task.remoteUrl = remoteUrl;
			task.expectedMD5 = expectedMD5;
			task.expectedBytes = expectedBytes;
			task.downloadedBytes = 0;
			task.status = DownloadStatus.Pending;
			// The worker gets the downloader and the task as one Tuple state object, which
			// TaskAction unpacks and validates.
			task.task = m_taskFactory.StartNew(TaskAction, new Tuple<HttpDownloaderByHttpClient, DownloadTask>(this, task));
			lock (m_downloadTaskList)
			{
				m_downloadTaskList.Add(task);
			}
			return true;
		}

		/// <summary>
		/// 通过本地存储路径查询下载任务的详情.
		/// </summary>
		/// <param name="localPath">本地存储路径</param>
		/// <returns>存储了下载任务详情的结构体</returns>
		private DownloadTask QueryTask(string localPath)
        {
			lock (m_downloadTaskList)
			{
				// Returns the first task whose path matches by ordinal, case-sensitive string
				// comparison, or null.
				return m_downloadTaskList.Find(x => x.localPath.Equals(localPath));
			}
		}

		/// <summary>
		/// 查询是否已存在下载任务.
		/// </summary>
		/// <param name="localPath">本地存储路径</param>
		public override bool HasTask(string localPath)
		{
			return QueryTask(localPath) != null;
		}

		/// <summary>
		/// 查询下载任务状态
		/// </summary>
		/// <param name="localPath">本地存储路径</param>
		/// <returns>下载任务状态</returns>
		public override DownloadStatus GetTaskStatus(string localPath)
		{
			var task = QueryTask(localPath);
			if (task == null)
			{
				return DownloadStatus.Unknown;
			}
			return task.status;
		}

		/// <summary>
		/// 查询此文件下载任务当前已经下载的字节数
		/// </summary>
		/// <param name="localPath">本地存储路径</param>
		/// <returns>当前此下载任务已下载字节数</returns>
		public override long GetTaskDownloadedBytes(string localPath)
		{
			var task = QueryTask(localPath);
			if (task == null)
			{
				return 0;
			}
			return task.downloadedBytes;
		}

		/// <summary>
		/// 查询此文件下载任务需要下载的总数
		/// </summary>
		/// <param name="localPath">本地存储路径</param>
		/// <returns>需下载总字节数</returns>
		public override long GetTaskExpectedBytes(string localPath)
		{
			var task = QueryTask(localPath);
			if (task == null)
			{
				return 0;
			}
			return task.expectedBytes;
		}

		/// <summary>
		/// 获取当前已经下了的总字节数.
		/// </summary>
		/// <returns>当前已下载的总字节数</returns>
		public override long GetAllTasksDownloadedBytes()
		{
			lock (m_downloadTaskList)
			{
				// Finished, failed and running tasks all count. A task started with expectedBytes
				// 0 adds nothing to the matching expected total.
				return m_downloadTaskList.Sum(x => x.downloadedBytes);
			}
		}

		/// <summary>
		/// 获取需下载的总字节数.
		/// </summary>
		/// <returns>需下载的总字节数</returns>
		public override long GetAllTasksExpectedBytes()
		{
			lock (m_downloadTaskList)
			{
				return m_downloadTaskList.Sum(x => x.expectedBytes);
			}
		}

		/// <summary>
		/// 是否所有下载任务都已经完成(可能有失败).
		/// </summary>
		/// <returns>全部完成返回true; 至少一个未完成返回false.</returns>
		public override bool IsAllTasksCompleted()
		{
			lock (m_downloadTaskList)
			{
				// Task.IsCompleted is true for ran-to-completion, faulted and cancelled tasks
				// alike. An empty list yields true.
				return m_downloadTaskList.All(x => x.task.IsCompleted);
			}
		}

		/// <summary>
		/// 获取处于特定状态的任务列表.
		/// </summary>
		/// <param name="status">状态值</param>
		/// <returns>处于特定状态的任务列表</returns>
		public override List<string> GetTaskListInStatus(DownloadStatus status)
		{
			lock (m_downloadTaskList)
			{
				// Builds a new list of paths under the lock, so the caller can enumerate it while
				// workers keep changing statuses.
				return m_downloadTaskList.Where(x => x.status == status).Select(y => y.localPath).ToList();
			}
		}

		/// <summary>
		/// 执行下载任务的函数.
		/// </summary>
		/// <param name="obj">状态数据指针</param>
		private static void TaskAction(object obj)
		{
			// Unpacks the state object passed by StartTask. Any other type or a null member is
			// logged and the worker exits without touching a task.
			if (!(obj is Tuple<HttpDownloaderByHttpClient, DownloadTask> tuple)
				|| tuple.Item1 == null
				|| tuple.Item2 == null)
			{
				Debug.LogError("[HttpDownloaderByHttpClient]Invalid parameter!");
				return;
			}

			HttpDownloaderByHttpClient downloader = tuple.Item1;
			DownloadTask task = tuple.Item2;
			// Only a Pending task is run, so the same DownloadTask cannot be driven by two
			// workers.
			if (task.status != DownloadStatus.Pending)
			{
				Debug.LogError("[HttpDownloaderByHttpClient]Invalid parameter!");
				return;
			}
			task.status = DownloadStatus.Downloading;

			if (enableLog)
			{
				Debug.Log(string.Format("[HttpDownloaderByHttpClient]Task action start for file:{0} on Thread({1}).", task.localPath, Thread.CurrentThread.ManagedThreadId));
			}

			// Cancellation is checked before and after the file deletion, so a cancelled
			// downloader leaves the task Cancelled without starting a transfer.
			if (downloader.m_cancelSource.IsCancellationRequested)
			{
				task.status = DownloadStatus.Cancelled;
				return;
			}

			try
			{
				// Each download starts from an empty file. A deletion error, such as the file
				// being locked, marks the task Failed with no retry.
				if (File.Exists(task.localPath))
				{
					File.Delete(task.localPath);
				}
			}
			catch (System.Exception exception)
			{
				Debug.LogError("[HttpDownloaderByHttpClient]Failed to delete file:" + task.localPath + " with exception:" + exception.Message);
				task.status = DownloadStatus.Failed;
				return;
			}

			if (downloader.m_cancelSource.IsCancellationRequested)
			{
				task.status = DownloadStatus.Cancelled;
				return;
			}

			// ContinuesDownload leaves its outcome in task.status. Success or Cancelled ends the
			// loop, and each Failed adds one to retryCount. With FAILED_RETRY_COUNT 2, three
			// Failed outcomes give counts 1, 2, 3; 3 > 2 stops the loop with the task left Failed.
			int retryCount = 0;
			while (true)
            {
				ContinuesDownload(downloader, task);
				if (task.status == DownloadStatus.Success || task.status == DownloadStatus.Cancelled)
				{
					break;
				}
				// A status other than Failed repeats the attempt without using up a retry.
				retryCount += task.status == DownloadStatus.Failed ? 1 : 0;
				if (retryCount > FAILED_RETRY_COUNT)
				{
					break;
				}
				// Restores Downloading so the next attempt starts from the running state.
				task.status = DownloadStatus.Downloading;
			}
		}

		/// <summary>
		/// 检查蜂窝网络策略, 并循环等待 (如果此时为非WIFI网络)
		/// </summary>
		private void CheckAndWaitNetworkCondition()
		{
			// The policy and network type are re-read on every pass, so switching downloadPolicy
			// or leaving cellular ends the wait. Cancellation ends it by throwing
			// OperationCanceledException.
			while (downloadPolicy == DownloadPolicy.AllowOnlyWifi && NetworkHelper.IsCellularNetwork())
			{
				if (m_cancelSource.IsCancellationRequested)
				{
					throw new OperationCanceledException();
				}
				if (enableLog)
				{
					Debug.Log("[HttpDownloaderByHttpClient]Pause 100 milliseconds and waiting for WIFI.");
				}
				// TIMEOUT_SECONDS is passed as milliseconds here, so each pass sleeps 20 ms.
				Thread.Sleep(TIMEOUT_SECONDS);
			}
		}

		/// <summary>
		/// 下载重试次数
		/// </summary>
		private const int FAILED_RETRY_COUNT = 2;
		/// <summary>
		/// 最大并发数量
		/// </summary>
		private const int MAX_CONNECTION_COUNT = 512;
		/// <summary>
		/// HttpClient连接超时时间
		/// </summary>
		private const int TIMEOUT_SECONDS = 20;
		/// <summary>
		/// 缓冲区大小
		/// </summary>
		private const int RECEIVE_BUFFER_SIZE = 131072;
		/// <summary>
		/// FileStream大小
		/// </summary>
		private const int RECEIVE_WINDOW_SIZE = 1048576;

		/// <summary>
		/// 并发下载数
		/// </summary>
		private readonly int m_concurrentCount = 1;

		/// <summary>
		/// 下载任务列表
		/// </summary>
		private List<DownloadTask> m_downloadTaskList = new List<DownloadTask>();

		/// <summary>
		/// 协作取消令牌
		/// </summary>
		private CancellationTokenSource m_cancelSource;

		/// <summary>
		/// Scheduler behind m_taskFactory, created with the argument 1.
		/// </summary>
		private LimitedConcurrencyTaskScheduler m_taskScheduler;

		/// <summary>
		/// 线程操作消息泵单元
		/// </summary>
		private TaskFactory m_taskFactory;

		/// <summary>
		/// HttpClient实例
		/// </summary>
		private HttpClient m_httpClient;

		/// <summary>
		/// 下载任务结构体
		/// </summary>
		private class DownloadTask
        {
			/// <summary>
			/// 本地存储路径
			/// </summary>
			public string localPath;
			/// <summary>
			/// 服务器下载路径
			/// </summary>
			public string remoteUrl;
			/// <summary>
			/// 校验的MD5
			/// </summary>
			public string expectedMD5;
			/// <summary>
			/// 校验的文件大小
			/// </summary>
			public long expectedBytes;
			/// <summary>
			/// 已下载文件大小
			/// </summary>
			public long downloadedBytes;
			/// <summary>
			/// 下载任务状态
			/// </summary>
			public DownloadStatus status;
			/// <summary>
			/// 任务执行单元
			/// </summary>
			public Task task;
		}
    }
}
