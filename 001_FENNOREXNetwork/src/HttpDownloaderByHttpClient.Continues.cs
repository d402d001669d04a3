/*
 * Runs one resumable download attempt with HttpClient. It opens the local file, asks the server
 * for the bytes after its current length, and appends the body in buffer-sized chunks. It then
 * checks the final size and the optional MD5, and records the outcome in task.status. A linked
 * token source combines the downloader's cancel token with a timeout that is restarted before
 * every read. The catch block tells the two apart by asking whether the downloader's own source
 * was cancelled. All async calls block through GetAwaiter().GetResult(), so the calling thread
 * waits for the whole attempt.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using UnityEngine;

namespace FENNOREX.Network
{
	public partial class HttpDownloaderByHttpClient
	{
		/// <summary>
		/// 一次下载尝试: 从本地文件已有字节处续传, 完成后校验文件大小和MD5.
		/// </summary>
		private static void ContinuesDownload(HttpDownloaderByHttpClient downloader, DownloadTask task)
		{
			// Declared outside the try so that finally can dispose it even when an exception comes
			// before it is created.
			CancellationTokenSource timeoutSource = null;
			try
			{
				downloader.CheckAndWaitNetworkCondition();
				// Linked, so cancelling the downloader also cancels this token. CancelAfter on
				// this source adds a timeout for this attempt only.
				timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(downloader.m_cancelSource.Token);
				// OpenOrCreate keeps bytes from an earlier attempt, and FileShare.Read lets others
				// read the file while it is written.
				using (var fileStream = new FileStream(task.localPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read, RECEIVE_WINDOW_SIZE))
				{
					// Seeking to the end returns the current length, which is both the resume
					// offset and the write position. For example, 4096 bytes on disk leads to a
					// request for bytes 4096 onward.
					task.downloadedBytes = fileStream.Seek(0, SeekOrigin.End);
					// An unknown size (0 or less) always requests. A file that is already at or
					// past the expected size skips the network and goes straight to the checks
					// below.
					if (task.expectedBytes <= 0 || task.downloadedBytes < task.expectedBytes)
					{
						using (var request = new HttpRequestMessage(HttpMethod.Get, task.remoteUrl))
						{
							if (task.downloadedBytes > 0)
							{
								request.Headers.Range = new RangeHeaderValue(task.downloadedBytes, null);
							}
							// ResponseHeadersRead returns once the headers arrive, so the body is
							// streamed rather than buffered in memory.
							using (var response = downloader.m_httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeoutSource.Token).GetAwaiter().GetResult())
							{
								// A non-success status throws, and the catch records Failed.
								response.EnsureSuccessStatusCode();
								// Any other success status, such as 200, carries the whole body
								// from byte 0, so the bytes already on disk are dropped.
								if (response.StatusCode != HttpStatusCode.PartialContent)
								{
									// 服务器未按Range返回时从头写入
									fileStream.SetLength(0);
									task.downloadedBytes = 0;
								}
								using (var stream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
								{
									var buffer = new byte[RECEIVE_BUFFER_SIZE];
									while (true)
									{
										// Restarting the timer before each read bounds every
										// single read to TIMEOUT_SECONDS, not the whole transfer.
										timeoutSource.CancelAfter(TimeSpan.FromSeconds(TIMEOUT_SECONDS));
										int read = stream.ReadAsync(buffer, 0, buffer.Length, timeoutSource.Token).GetAwaiter().GetResult();
										if (read <= 0)
										{
											break;
										}
										fileStream.Write(buffer, 0, read);
										task.downloadedBytes += read;
									}
								}
							}
						}
					}
				}

				// A mismatch deletes the whole file. For example, 900 of 1000 bytes leaves
				// nothing, and the next attempt starts from 0.
				if (task.expectedBytes > 0 && task.downloadedBytes != task.expectedBytes)
				{
					Debug.LogError(string.Format("[HttpDownloaderByHttpClient]Unmatched file size({0} / {1}) for file({2})", task.downloadedBytes, task.expectedBytes, task.remoteUrl));
					File.Delete(task.localPath);
					task.status = DownloadStatus.Failed;
					return;
				}
				if (!string.IsNullOrEmpty(task.expectedMD5))
				{
					task.status = DownloadStatus.Checking;
					var actualMD5 = MD5Helper.GetFileMD5(task.localPath);
					// Equals is an ordinal, case-sensitive comparison, so both hashes must use the
					// same hex letter case.
					if (!actualMD5.Equals(task.expectedMD5))
					{
						Debug.LogError("[HttpDownloaderByHttpClient]Error md5 for " + task.remoteUrl + ", expected MD5(" + task.expectedMD5 + "), actual MD5(" + actualMD5 + ")");
						File.Delete(task.localPath);
						task.status = DownloadStatus.Failed;
						return;
					}
				}
				task.status = DownloadStatus.Success;
			}
			catch (Exception exception)
			{
				// Checked first, so any exception after a cancel counts as Cancelled and is not
				// logged. The partial file stays for a later resume.
				if (downloader.m_cancelSource.IsCancellationRequested)
				{
					task.status = DownloadStatus.Cancelled;
					return;
				}
				// 取消源未取消时的OperationCanceledException来自超时
				task.status = exception is OperationCanceledException ? DownloadStatus.Timeout : DownloadStatus.Failed;
				Debug.LogError(string.Format("[HttpDownloaderByHttpClient]Download {0} ended with {1}: {2}", task.remoteUrl, task.status, exception.Message));
			}
			finally
			{
				// The null check covers exceptions thrown before the source was created.
				timeoutSource?.Dispose();
			}
		}
	}
}
