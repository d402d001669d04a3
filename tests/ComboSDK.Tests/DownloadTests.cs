/*
 * Runs each downloader implementation end to end against an HttpListener that each test instance
 * starts on its own loopback port and temp folder. Serve answers every request from the offset in
 * its Range header and records the header in ranges, so tests can count attempts and spot resumes.
 * chunkDelayMs and truncateOnce let a test slow the reply or cut the first one short. Dispose
 * disposes every downloader built through Create before closing the listener.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using FENNOREX.Network;
using UnityEngine;
using Xunit;

/// <summary>FENNOREX.Network downloads against a loopback HttpListener serving one file with Range support.</summary>
public sealed class DownloadTests : IDisposable
{
    /// <summary>
    /// Values run 0..250 and repeat every 251 bytes. Since 251 is prime and does not divide 16384,
    /// no two 16384-byte chunks of the file are alike, so a chunk written in the wrong place
    /// changes the file.
    /// </summary>
    static readonly byte[] content = Enumerable.Range(0, 300_000).Select(i => (byte)(i * 7 % 251)).ToArray();
    /// <summary>
    /// Lowercase hex, the form StartTask is given.
    /// </summary>
    static readonly string md5 = Convert.ToHexStringLower(MD5.HashData(content));

    readonly HttpListener listener = new HttpListener();
    readonly List<HttpDownloader> downloaders = new List<HttpDownloader>();
    readonly ConcurrentQueue<string> ranges = new ConcurrentQueue<string>();
    /// <summary>
    /// A fresh temp directory per test instance keeps file.bin and any partial file apart from
    /// other tests.
    /// </summary>
    readonly string path = Path.Combine(Directory.CreateTempSubdirectory("dl").FullName, "file.bin");
    readonly string url;
    volatile int chunkDelayMs;
    volatile bool truncateOnce;

    public DownloadTests()
    {
        // Port 0 lets the OS choose a free port; the probe is stopped so HttpListener can bind the
        // same number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        url = $"http://127.0.0.1:{port}/file.bin";
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Each request is served on its own task, so a slow or cut response does not hold up later
        // requests.
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                _ = Task.Run(() => Serve(context));
            }
        });
    }

    void Serve(HttpListenerContext context)
    {
        var range = context.Request.Headers["Range"];
        ranges.Enqueue(range);
        // Only the open-ended form is parsed: "bytes=100000-" gives from 100000, and no header
        // gives 0.
        var from = range == null ? 0 : int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
        var response = context.Response;
        if (range != null)
        {
            response.StatusCode = 206;
            // For that example the reply is 206, with Content-Range "bytes 100000-299999/300000"
            // and a length of 200,000.
            response.AddHeader("Content-Range", $"bytes {from}-{content.Length - 1}/{content.Length}");
        }
        response.ContentLength64 = content.Length - from;
        // The flag is read and cleared at once, so only the first request after a test sets it is
        // cut; the retry gets the full rest.
        var truncate = truncateOnce;
        truncateOnce = false;
        try
        {
            for (var i = from; i < content.Length; i += 16384)
            {
                // From offset 0, the first chunk starting at or past 150,000 is at 163,840 (ten
                // chunks), so that many bytes are written before the abort.
                if (truncate && i >= content.Length / 2)
                {
                    // Flushing and waiting lets the bytes already written arrive before the
                    // connection is aborted, leaving a partial download to resume from.
                    response.OutputStream.Flush();
                    Thread.Sleep(200);
                    response.Abort();
                    return;
                }
                Thread.Sleep(chunkDelayMs);
                response.OutputStream.Write(content, i, Math.Min(16384, content.Length - i));
            }
            response.Close();
        }
        catch (Exception)
        {
            // the client went away
        }
    }

    HttpDownloader Create(string kind)
    {
        // Any kind other than the two named, "UnityWebRequest" included, gets the UnityWebRequest
        // downloader. Every one is kept for Dispose.
        HttpDownloader downloader = kind switch
        {
            "HttpClient" => new HttpDownloaderByHttpClient(DownloadPolicy.AllowAlways, 1),
            "HttpWebRequest" => new HttpDownloaderByHttpWebRequest(DownloadPolicy.AllowAlways, 1),
            _ => new HttpDownloaderByUnityWebRequest(1),
        };
        downloaders.Add(downloader);
        return downloader;
    }

    DownloadStatus Run(HttpDownloader downloader, string expectedMD5)
    {
        // StartTask returns false when it refuses the task. RunUntil runs frames for up to 30
        // seconds until every task has ended.
        Assert.True(downloader.StartTask(path, url, expectedMD5, content.Length));
        Assert.True(Player.RunUntil(downloader.IsAllTasksCompleted, 30f));
        return downloader.GetTaskStatus(path);
    }

    public void Dispose()
    {
        // lets a finished MD5 check task end before its handler is disposed
        Thread.Sleep(50);
        downloaders.ForEach(x => x.Dispose());
        listener.Close();
    }

    [Theory]
    [InlineData("HttpClient")]
    [InlineData("HttpWebRequest")]
    [InlineData("UnityWebRequest")]
    public void Download_fetches_file_with_size_and_md5(string kind)
    {
        var downloader = Create(kind);
        Assert.Equal(DownloadStatus.Success, Run(downloader, md5));
        Assert.Equal(content, File.ReadAllBytes(path));
        Assert.Equal(content.Length, downloader.GetTaskDownloadedBytes(path));
    }

    [Theory]
    [InlineData("HttpClient")]
    [InlineData("HttpWebRequest")]
    [InlineData("UnityWebRequest")]
    public void Download_md5_mismatch_fails_after_three_attempts(string kind)
    {
        // Thirty-two zeros never equal the real MD5, so every attempt fails its check: ranges ends
        // up holding three requests, and no file is left at path.
        Assert.Equal(DownloadStatus.Failed, Run(Create(kind), new string('0', 32)));
        Assert.Equal(3, ranges.Count);
        Assert.False(File.Exists(path));
    }

    [Theory]
    [InlineData("HttpClient")]
    [InlineData("HttpWebRequest")]
    [InlineData("UnityWebRequest")]
    public void Download_resumes_from_bytes_on_disk(string kind)
    {
        // UnityWebRequest is handed a partial file named path.md5.tmp holding the first 100,000
        // bytes. The other kinds get their first reply cut short and must resume it. Either way,
        // some request must carry a Range that starts past 0.
        if (kind == "UnityWebRequest")
        {
            File.WriteAllBytes(path + "." + md5 + ".tmp", content.Take(100_000).ToArray());
        }
        else
        {
            truncateOnce = true;
        }
        Assert.Equal(DownloadStatus.Success, Run(Create(kind), md5));
        Assert.Equal(content, File.ReadAllBytes(path));
        Assert.Contains(ranges, x => x != null && x != "bytes=0-");
    }

    [Theory]
    [InlineData("HttpClient")]
    [InlineData("HttpWebRequest")]
    public void Download_can_be_queried_and_cancelled(string kind)
    {
        // At 200 ms per 16384-byte chunk, the 300,000 bytes take 19 chunks, about 3.8 seconds,
        // which leaves time to see Downloading and cancel.
        chunkDelayMs = 200;
        var downloader = Create(kind);
        Assert.True(downloader.StartTask(path, url, md5, content.Length));
        Assert.True(Player.RunUntil(() => downloader.GetTaskDownloadedBytes(path) > 0));
        Assert.Equal(DownloadStatus.Downloading, downloader.GetTaskStatus(path));
        // Disposing a downloader while its task runs ends that task as Cancelled.
        downloader.Dispose();
        Assert.True(Player.RunUntil(downloader.IsAllTasksCompleted));
        Assert.Equal(DownloadStatus.Cancelled, downloader.GetTaskStatus(path));
    }

    [Fact]
    public void Download_limited_speed_throttles()
    {
        var downloader = (HttpDownloaderByHttpWebRequest)Create("HttpWebRequest");
        // The test only asks that the 300,000 bytes then take more than 1.5 seconds.
        downloader.limitedSpeed = 100_000;
        var watch = Stopwatch.StartNew();
        Assert.Equal(DownloadStatus.Success, Run(downloader, md5));
        Assert.True(watch.Elapsed.TotalSeconds > 1.5, watch.Elapsed.ToString());
    }

    [Fact]
    public void Download_second_task_for_same_path_is_refused()
    {
        var first = Create("HttpClient");
        Assert.True(first.StartTask(path, url, md5, content.Length));
        // A path with a running task is refused, both by the same downloader and by one of another
        // kind. The test then waits for the first task to end.
        Assert.False(first.StartTask(path, url, md5, content.Length));
        Assert.False(Create("UnityWebRequest").StartTask(path, url, md5, content.Length));
        Assert.True(Player.RunUntil(first.IsAllTasksCompleted));
    }

    [Fact]
    public void Download_speed_test_counts_flow_inside_its_window()
    {
        var speedTest = new SpeedTest(0.2f);
        // With a 0.2 s window, 1000 + 3000 bytes give 4000 / 0.2 = 20000 per second. After 300 ms
        // both entries are outside the window and the speed is 0.
        speedTest.AddFlow(1000);
        speedTest.AddFlow(3000);
        Assert.Equal(20000f, speedTest.GetSpeed());
        Thread.Sleep(300);
        Assert.Equal(0f, speedTest.GetSpeed());
    }
}
