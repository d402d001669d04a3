// Game-server stand-in: runs Server on the port given until Ctrl+C or SIGTERM.
using System;
using System.Threading;

namespace ComboServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5123;
            var server = new Server(args.Length > 1 ? args[1] : null);
            server.Start(port);
            Console.WriteLine($"ComboServer listening on {server.BaseUrl} (Ctrl+C stops it)");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
            stop.Wait();
            server.Stop();
        }
    }
}
