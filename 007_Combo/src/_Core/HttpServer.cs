/*
 * Runs a loopback HTTP listener whose accept loop runs on the thread pool. StartServer gets a port
 * by letting the OS assign one to a TcpListener on port 0, releases it, and binds HttpListener to
 * that port. Serve then takes requests one at a time and answers each with the same 200 JSON
 * reply.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace _Core
{
    /// <summary>
    /// Local HTTP server on 127.0.0.1 (a free port); it answers every request with a health reply.
    /// </summary>
    public class HttpServer : Singleton<HttpServer>
    {
        private HttpListener listener;

        public void StartServer()
        {
            // Repeat calls on the same instance return at once.
            if (listener != null) return;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string url = $"http://127.0.0.1:{port}/";
            listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Log.I($"Local HTTP server listening on {url}");
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                try
                {
                    // The path, method and body of the request are never read.
                    var context = await listener.GetContextAsync();
                    var body = Encoding.UTF8.GetBytes("{\"status\":\"ok\"}");
                    context.Response.StatusCode = 200;
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    // A failed request is logged, and the loop goes on while the listener is still
                    // listening.
                    Log.E(e);
                }
            }
        }
    }
}
