using System;
using System.Collections.Generic;

namespace FENNOREX.Network
{
	/// <summary>
	/// 文件下载器(抽象基类)
	/// </summary>
	public abstract class HttpDownloader : IDisposable
    {
		/// <summary>
		/// 是否开启日志; 日志默认关闭.
		/// </summary>
		public static bool enableLog { get; set; } = false;

		/// <summary>
		/// Sent as the User-Agent header on every request made by the HttpClient variant.
		/// </summary>
		protected const string USER_AGENT = "Wellatec Http Downloader";

		/// <summary>
		/// 开启(新的)下载任务.
		/// </summary>
		/// <param name="localPath">本地存储路径</param>
		/// <param name="remoteUrl">服务器下载路径</param>
		/// <param name="expectedMD5">校验的MD5(忽略此参数通过传空字符串)</param>
		/// <param name="expectedBytes">校验的文件总大小(忽略此参数通过传0)</param>
		/// <returns>添加任务是否成功</returns>
		public abstract bool StartTask(string localPath, string remoteUrl, string expectedMD5, long expectedBytes);

		/// <summary>
		/// 是否已经存在了对于文件的下载任务.
		/// </summary>
		/// <param name="localPath">本地存储路径</param>
		/// <returns>存在返回true; 否则返回false.</returns>
		public abstract bool HasTask(string localPath);

		/// <summary>
		/// 获取下载任务状态
		/// </summary>
		/// <param name="localPath">本地存储路径</param>
		/// <returns>下载任务状态</returns>
		public abstract DownloadStatus GetTaskStatus(string localPath);

		/// <summary>
		/// 查询此文件下载任务当前已经下载的字节数
		/// </summary>
		/// <param name="localPath">本地存储路径</param>
		/// <returns>当前已下载字节数</returns>
		public abstract long GetTaskDownloadedBytes(string localPath);

		/// <summary>
		/// 查询此文件下载任务需要下载的总数
		/// </summary>
		/// <param name="localPath">本地存储路径</param>
		/// <returns>需下载总字节数</returns>
		public abstract long GetTaskExpectedBytes(string localPath);

		/// <summary>
		/// 获取当前已经下了的总字节数.
		/// </summary>
		/// <returns>当前已下载的总字节数</returns>
		public abstract long GetAllTasksDownloadedBytes();

		/// <summary>
		/// 获取需下载的总字节数.
		/// </summary>
		/// <returns>需下载的总字节数</returns>
		public abstract long GetAllTasksExpectedBytes();

		/// <summary>
		/// 是否所有下载任务都已经完成(可能有失败).
		/// </summary>
		/// <returns>全部完成返回true; 至少一个未完成返回false.</returns>
		public abstract bool IsAllTasksCompleted();

		/// <summary>
		/// 获取处于特定状态的任务列表.
		/// </summary>
		/// <param name="status">状态值</param>
		/// <returns>处于特定状态的任务列表</returns>
		public abstract List<string> GetTaskListInStatus(DownloadStatus status);

		/// <summary>
		/// 获取调试信息
		/// </summary>
		public abstract string GetDebugInfo();

		/// <summary>
		/// 销毁对象, 通过释放所有持有的资源, 并结束下载任务.
		/// </summary>
		public abstract void Dispose();

		/// <summary>
		/// 在实例中保留全部已创建的对象.
		/// </summary>
		protected static List<HttpDownloader> ms_instanceList = new List<HttpDownloader>();
    }
}
