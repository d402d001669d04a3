/*
 * Declares the download task states and network policy values; status order matters, because
 * callers treat Success and every later value as finished.
 */
namespace FENNOREX.Network
{
    public enum DownloadStatus
    {
        Unknown = 0,
        Pending,
        Downloading,
        Checking,
        Success,
        Failed,
        Cancelled,
        Timeout,
    }

    public enum DownloadPolicy
    {
        /// <summary>
        /// 仅限WIFI
        /// </summary>
        AllowOnlyWifi = 0,
        /// <summary>
        /// 移动网络
        /// </summary>
        AllowAlways,
    }
}
