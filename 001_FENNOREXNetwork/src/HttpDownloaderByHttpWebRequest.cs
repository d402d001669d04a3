/*
 * Queues file downloads for an HttpWebRequest-based downloader, and its static constructor adjusts
 * process-wide ServicePointManager settings. StartTask rejects a local path that any live
 * downloader already holds, records a DownloadTask, and schedules TaskAction with this instance
 * and the task through a TaskFactory tied to one cancellation token. TaskAction deletes any
 * existing file, then repeats ContinuesDownload and decides between stopping and retrying from
 * task.status. The query methods share the lock on the task list with StartTask, so progress
 * written by worker threads can be polled, and Dispose cancels the token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace FENNOREX.Network
{
	/// <summary>
	/// 文件下载器(基于HttpWebRequest实现)
	/// <para></para>
	/// * ServicePointManager.Expect100Continue = false 解决HttpWebRequest的POST报错 "The underlying connection was closed/An existing connection was forcibly closed by the remote host"
	/// </summary>
	public partial class HttpDownloaderByHttpWebRequest : HttpDownloader
    {
		/// <summary>
		/// 下载策略(用于区分蜂窝网络下是否下载)
		/// </summary>
		public DownloadPolicy downloadPolicy { get; set; }

		/// <summary>
		/// 限制下载的最大速度(0: 不限速)
		/// </summary>
		public long limitedSpeed { get; set; }

		/// <summary>
		/// Runs once per process before first use of the type. Its settings affect every
		/// ServicePoint created afterwards, and enableLog is read only at that moment.
		/// </summary>
		static HttpDownloaderByHttpWebRequest()
        {
			// Assignment replaces whatever callback was installed before, including one appended
			// by HttpDownloaderByHttpClient. It accepts a certificate only when no SSL policy
			// errors were reported.
			ServicePointManager.ServerCertificateValidationCallback = (
				object sender,
				X509Certificate certificate,
				X509Chain chain,
				SslPolicyErrors sslPolicyErrors
			) => sslPolicyErrors == SslPolicyErrors.None;

			// Raises the per-host connection cap to 128. Expect100Continue false stops requests
			// from waiting for a 100-Continue reply before sending a body.
			ServicePointManager.DefaultConnectionLimit = MAX_CONNECTION_COUNT;
			ServicePointManager.Expect100Continue = false;
			ServicePointManager.UseNagleAlgorithm = true;

			if (enableLog)
			{
				Debug.Log(string.Format("[HttpDownloaderByHttpWebRequest]Static construct with ServicePointManager.DefaultConnectionLimit = {0}.", MAX_CONNECTION_COUNT));
			}
		}

		/// <summary>
		/// 创建下载器实例
		/// </summary>
		/// <param name="policy">下载策略(用于区分蜂窝网络下是否下载)!</param>
		/// <param name="concurrentCount">下载的并发数量(并发数太大,内存占用会增高,甚至出现问题!)</param>
		public HttpDownloaderByHttpWebRequest(DownloadPolicy policy, int concurrentCount)
		{
			downloadPolicy = policy;
			// Clamps the requested count to 128, so 300 gives 128 and 8 gives 8.
			m_concurrentCount = Math.Min(concurrentCount, MAX_CONNECTION_COUNT);

			m_cancelSource = new CancellationTokenSource();
			// Every task from m_taskFactory is queued on this scheduler, which is constructed with
			// the argument 1.
			m_taskScheduler = new LimitedConcurrencyTaskScheduler(1);
			// Tasks carry m_cancelSource.Token, so a StartNew made after Cancel produces an
			// already-cancelled task that never runs TaskAction.
			m_taskFactory = new TaskFactory(
				m_cancelSource.Token,
				TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
				TaskContinuationOptions.None,
				m_taskScheduler
			);
			// Registration makes this instance's tasks part of the duplicate-path check in every
			// StartTask.
			lock (ms_instanceList)
			{
				ms_instanceList.Add(this);
			}
			if (enableLog)
			{
				Debug.Log(string.Format("[HttpDownloaderByHttpWebRequest]Construct with paramters({0}, {1}).",
					policy.ToString(),
					concurrentCount));
			}
		}

        /// <summary>
        /// 销毁下载器实例
        /// </summary>
        public override void Dispose()
		{
			if (enableLog)
			{
				Debug.Log("[HttpDownloaderByHttpWebRequest]Dispose");
			}

			// Removal under the lock makes a repeated Dispose return early. It also takes this
			// instance's tasks out of later duplicate checks.
			lock (ms_instanceList)
			{
				if (!ms_instanceList.Remove(this))
				{
					return;
				}
			}

			// Cancel precedes Dispose because a disposed source cannot be cancelled; workers
			// observe the request through IsCancellationRequested.
			m_cancelSource.Cancel();
			m_cancelSource.Dispose();
			m_taskFactory = null;
			m_taskScheduler = null;
		}

		/// <summary>
		/// 获取调试信息
		/// </summary>
		public override string GetDebugInfo()
		{
			string ret = string.Empty;
			// Reports only tasks in Downloading, one "name : downloaded / expected" line each;
			// with none it returns an empty string.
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
		/// 开启(新的)下载任务.
		/// </summary>
		/// <param name="localPath">本地存储路径</param>
		/// <param name="remoteUrl">服务器下载路径</param>
		/// <param name="expectedMD5">校验的MD5(忽略此参数通过传空字符串)</param>
		/// <param name="expectedBytes">校验的文件总大小(忽略此参数通过传0)</param>
		/// <returns>添加任务是否成功</returns>
		public override bool StartTask(string localPath, string remoteUrl, string expectedMD5, long expectedBytes)
		{
			// Each HasTask takes its own list lock while this lock is held, so the path is checked
			// against all registered downloaders, this one included.
			lock (ms_instanceList)
			{
				if (ms_instanceList.Any(x => x.HasTask(localPath)))
				{
					Debug.LogError("[HttpDownloaderByHttpWebRequests]Existed task for file: " + localPath + ".");
					return false;
				}
			}

			if (enableLog)
			{
				Debug.Log(string.Format("[HttpDownloaderByHttpWebRequest]Start Task({0}, {1}, {2}, {3}).", localPath, remoteUrl, expectedMD5, expectedBytes));
			}

			var task = new DownloadTask();
			task.localPath = localPath;
			task.remoteUrl = remoteUrl;
			task.expectedMD5 = expectedMD5;
			task.expectedBytes = expectedBytes;
			task.downloadedBytes = 0;
			task.status = DownloadStatus.Pending;
			// The downloader and the task travel to TaskAction as a single Tuple state object.
			task.task = m_taskFactory.StartNew(TaskAction, new Tuple<HttpDownloaderByHttpWebRequest, DownloadTask>(this, task));
			lock (m_downloadTaskList)
			{
				m_downloadTaskList.Add(task);
			}
			return true;
		}

		/// <summary>
		/// 通过全路径查询下载任务
		/// </summary>
		/// <param name="localPath">本地存储路径</param>
		/// <returns>存储了下载任务详情的结构体</returns>
		private DownloadTask QueryTask(string localPath)
		{
			lock (m_downloadTaskList)
			{
				// Ordinal, case-sensitive path match; yields the first match or null.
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
		/// <returns>当前已下载字节数</returns>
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
		/// 查询此文件下载任务需要下载的总字节数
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
				// Counts every task regardless of status. Tasks started with expectedBytes 0
				// contribute nothing to the expected total.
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
				// Completion includes faulted and cancelled tasks. An empty list gives true.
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
				// A fresh list of paths is built under the lock, so callers can enumerate it while
				// workers update statuses.
				return m_downloadTaskList.Where(x => x.status == status).Select(y => y.localPath).ToList();
			}
		}

		/// <summary>
		/// 执行下载任务的函数.
		/// </summary>
		/// <param name="obj">状态数据指针</param>
		private static void TaskAction(object obj)
		{
			// Rejects a state object of any other type or with a null member, logging and exiting.
			if (!(obj is Tuple<HttpDownloaderByHttpWebRequest, DownloadTask> tuple)
				|| tuple.Item1 == null
				|| tuple.Item2 == null)
			{
				Debug.LogError("[HttpDownloaderByHttpWebRequest]Invalid parameter!");
				return;
			}

			HttpDownloaderByHttpWebRequest downloader = tuple.Item1;
			DownloadTask task = tuple.Item2;
			// Running only Pending tasks keeps one DownloadTask from being driven by two workers.
			if (task.status != DownloadStatus.Pending)
			{
				Debug.LogError("[HttpDownloaderByHttpWebRequest]Invalid parameter!");
				return;
			}
			task.status = DownloadStatus.Downloading;

			if (enableLog)
			{
				Debug.Log(string.Format("[HttpDownloaderByHttpWebRequest]Task action start for file:{0} on Thread({1}).", task.localPath, Thread.CurrentThread.ManagedThreadId));
			}

			// Cancellation is tested on both sides of the deletion, so no transfer begins once
			// cancellation is requested.
			if (downloader.m_cancelSource.IsCancellationRequested)
			{
				task.status = DownloadStatus.Cancelled;
				return;
			}

			try
			{
				// Every download begins with no file at the path. A deletion exception marks the
				// task Failed without retrying.
				if (File.Exists(task.localPath))
				{
					File.Delete(task.localPath);
				}
			}
			catch (System.Exception exception)
			{
				Debug.LogError("[HttpDownloaderByHttpWebRequest]Failed to delete file:" + task.localPath + " with exception:" + exception.Message);
				task.status = DownloadStatus.Failed;
				return;
			}

			if (downloader.m_cancelSource.IsCancellationRequested)
			{
				task.status = DownloadStatus.Cancelled;
				return;
			}

			// Success or Cancelled stops the loop, and each Failed outcome from ContinuesDownload
			// adds one to retryCount. Failed three times gives counts 1, 2, 3, and 3 > 2 ends the
			// loop with the task still Failed. Any other status repeats without counting.
			int retryCount = 0;
			while (true)
			{
				ContinuesDownload(downloader, task);
				if (task.status == DownloadStatus.Success || task.status == DownloadStatus.Cancelled)
				{
					break;
				}
				retryCount += task.status == DownloadStatus.Failed ? 1 : 0;
				if (retryCount > FAILED_RETRY_COUNT)
				{
					break;
				}
				// Resets the status so the next attempt starts as Downloading.
				task.status = DownloadStatus.Downloading;
			}
		}

		/// <summary>
		/// 检查蜂窝网络策略, 并循环等待
		/// </summary>
		private void CheckAndWaitNetworkCondition()
		{
			// Both conditions are re-read every pass, so leaving cellular or changing
			// downloadPolicy ends the wait. Cancellation ends it with OperationCanceledException.
			while (downloadPolicy == DownloadPolicy.AllowOnlyWifi && NetworkHelper.IsCellularNetwork())
			{
				if (m_cancelSource.IsCancellationRequested)
				{
					throw new OperationCanceledException();
				}
				if (enableLog)
				{
					Debug.Log("[HttpDownloaderByHttpWebRequest]Pause 100 milliseconds and waiting for WIFI.");
				}
				// Each pass sleeps 20 milliseconds before re-checking.
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// 下载重试次数
		/// </summary>
		private const int FAILED_RETRY_COUNT = 2;
		/// <summary>
		/// 最大并发数量
		/// </summary>
		private const int MAX_CONNECTION_COUNT = 128;
		/// <summary>
		/// HttpWebRequest连接超时时间
		/// </summary>
		private const int CONNECTION_TIMEOUT = 30000;
		/// <summary>
		/// 数据读写超时时间
		/// </summary>
		private const int READ_WRITE_TIMEOUT = 20000;
		/// <summary>
		/// 缓冲区大小
		/// </summary>
		private const int RECEIVE_BUFFER_SIZE = 131072;
		/// <summary>
		/// FileStream大小
		/// </summary>
		private const int RECEIVE_WINDOW_SIZE = 1048576;

		/// <summary>
		/// 并发数量
		/// </summary>
		private readonly int m_concurrentCount = 1;

		/// <summary>
		/// 下载任务集合
		/// </summary>
		private List<DownloadTask> m_downloadTaskList = new List<DownloadTask>();

		/// <summary>
		/// 协作取消令牌
		/// </summary>
		private CancellationTokenSource m_cancelSource;

		/// <summary>
		/// 并发限制
		/// </summary>
		private LimitedConcurrencyTaskScheduler m_taskScheduler;

		/// <summary>
		/// 消息泵单元
		/// </summary>
		private TaskFactory m_taskFactory;

		/// <summary>
		/// 速度测试
		/// </summary>
		private SpeedTest m_speedTest = new SpeedTest(2f);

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
			/// 已下载字节数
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
