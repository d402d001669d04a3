// Downloads a URL to a file with one of the FENNOREX.Network downloaders and prints the final status and MD5.
// Usage: dotnet run --project examples/Download -- <url> <file> [HttpClient|HttpWebRequest|UnityWebRequest]
using System;
using System.IO;
using System.Security.Cryptography;
using FENNOREX.Network;
using UnityEngine;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: Download <url> <file> [HttpClient|HttpWebRequest|UnityWebRequest]");
    return 2;
}
var path = Path.GetFullPath(args[1]);
File.Delete(path);
HttpDownloader downloader = (args.Length > 2 ? args[2] : "HttpClient") switch
{
    "HttpWebRequest" => new HttpDownloaderByHttpWebRequest(DownloadPolicy.AllowAlways, 1),
    "UnityWebRequest" => new HttpDownloaderByUnityWebRequest(1),
    _ => new HttpDownloaderByHttpClient(DownloadPolicy.AllowAlways, 1),
};
downloader.StartTask(path, args[0], "", 0);
Player.RunUntil(() => downloader.GetTaskStatus(path) >= DownloadStatus.Success, 600f);
var status = downloader.GetTaskStatus(path);
downloader.Dispose();
Console.WriteLine($"{downloader.GetType().Name}: {status}");
if (status == DownloadStatus.Success)
{
    using var stream = File.OpenRead(path);
    Console.WriteLine($"{Convert.ToHexStringLower(MD5.HashData(stream))}  {path} ({stream.Length} bytes)");
}
return status == DownloadStatus.Success ? 0 : 1;
