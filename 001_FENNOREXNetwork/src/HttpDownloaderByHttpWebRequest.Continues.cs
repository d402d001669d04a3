/*
 * Runs the same resumable attempt with a synchronous HttpWebRequest, ending in the same size and
 * MD5 checks and status values. Timeouts are set as request properties. Cancellation works by
 * aborting the request through a token registration. After each chunk, a throttle loop sleeps in
 * 10 ms steps while the measured speed is above limitedSpeed. Everything blocks the calling
 * thread.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace FENNOREX.Network
{
	public partial class HttpDownloaderByHttpWebRequest
	{
		/// <summary>
		/// 一次下载尝试: 从本地文件已有字节处续传(按limitedSpeed限速), 完成后校验文件大小和MD5.
		/// </summary>
		private static void ContinuesDownload(HttpDownloaderByHttpWebRequest downloader, DownloadTask task)
		{
			try
			{
				downloader.CheckAndWaitNetworkCondition();
				using (var fileStream = new FileStream(task.localPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read, RECEIVE_WINDOW_SIZE))
				{
					task.downloadedBytes = fileStream.Seek(0, SeekOrigin.End);
					if (task.expectedBytes <= 0 || task.downloadedBytes < task.expectedBytes)
					{
						var request = (HttpWebRequest)WebRequest.Create(task.remoteUrl);
						// Timeout bounds getting the response, and ReadWriteTimeout bounds each
						// read from the stream. Both are in milliseconds.
						request.Timeout = CONNECTION_TIMEOUT;
						request.ReadWriteTimeout = READ_WRITE_TIMEOUT;
						if (task.downloadedBytes > 0)
						{
							// AddRange with one value asks for everything from that offset to the
							// end.
							request.AddRange(task.downloadedBytes);
						}
						// The registration aborts the request when the downloader is cancelled,
						// which makes a blocked GetResponse or Read throw. Disposing it at the end
						// of the block unregisters it. GetResponse also throws a WebException for
						// error status codes.
						using (downloader.m_cancelSource.Token.Register(request.Abort))
						using (var response = (HttpWebResponse)request.GetResponse())
						using (var stream = response.GetResponseStream())
						{
							// Any status other than 206, such as 200, means the body starts at
							// byte 0, so existing bytes are discarded.
							if (response.StatusCode != HttpStatusCode.PartialContent)
							{
								// 服务器未按Range返回时从头写入
								fileStream.SetLength(0);
								task.downloadedBytes = 0;
							}
							var buffer = new byte[RECEIVE_BUFFER_SIZE];
							int read;
							while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
							{
								fileStream.Write(buffer, 0, read);
								task.downloadedBytes += read;
								// Feeds the meter that GetSpeed reads in the throttle loop.
								downloader.m_speedTest.AddFlow(read);
								// A limitedSpeed of 0 or less means no limit. Otherwise the loop
								// waits until the measured speed falls to the limit, checking for
								// cancellation on each pass so a cancel is not held up by
								// sleeping.
								while (true)
								{
									downloader.m_cancelSource.Token.ThrowIfCancellationRequested();
									if (downloader.limitedSpeed <= 0 || downloader.m_speedTest.GetSpeed() <= downloader.limitedSpeed)
									{
										break;
									}
									Thread.Sleep(10);
								}
							}
						}
					}
				}

				if (task.expectedBytes > 0 && task.downloadedBytes != task.expectedBytes)
				{
					Debug.LogError(string.Format("[HttpDownloaderByHttpWebRequest]Unmatched file size({0} / {1}) for file({2})", task.downloadedBytes, task.expectedBytes, task.remoteUrl));
					File.Delete(task.localPath);
					task.status = DownloadStatus.Failed;
					return;
				}
				if (!string.IsNullOrEmpty(task.expectedMD5))
				{
					task.status = DownloadStatus.Checking;
					var actualMD5 = MD5Helper.GetFileMD5(task.localPath);
					if (!actualMD5.Equals(task.expectedMD5))
					{
						Debug.LogError("[HttpDownloaderByHttpWebRequest]Error md5 for " + task.remoteUrl + ", expected MD5(" + task.expectedMD5 + "), actual MD5(" + actualMD5 + ")");
						File.Delete(task.localPath);
						task.status = DownloadStatus.Failed;
						return;
					}
				}
				task.status = DownloadStatus.Success;
			}
			catch (Exception exception)
			{
				// Any exception after a cancel, including the one from
				// ThrowIfCancellationRequested or from Abort, counts as Cancelled. The partial
				// file is kept.
				if (downloader.m_cancelSource.IsCancellationRequested)
				{
					task.status = DownloadStatus.Cancelled;
					return;
				}
				// The && parts bind tighter than ||, so either a WebException with Timeout status
				// or a timed-out inner SocketException counts as a timeout.
				bool timeout = exception is WebException webException && webException.Status == WebExceptionStatus.Timeout
					|| exception.InnerException is SocketException socketException && socketException.SocketErrorCode == SocketError.TimedOut;
				task.status = timeout ? DownloadStatus.Timeout : DownloadStatus.Failed;
				Debug.LogError(string.Format("[HttpDownloaderByHttpWebRequest]Download {0} ended with {1}: {2}", task.remoteUrl, task.status, exception.Message));
			}
		}
	}
}
