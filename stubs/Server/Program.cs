// Stand-in for the server-side Weekend Drops mod: the console start. Listens on SPT_BACKEND_URL
// (default http://127.0.0.1:6969) with the seed from the first argument or state.json beside it.
using System;
using System.Threading;

namespace WeekendDrops.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string seed = args.Length > 0 ? args[0] : BackendServer.DefaultSeedPath;
            using var server = new BackendServer(BackendServer.EnvironmentUrl, seed);
            server.Start();
            Console.WriteLine($"[WeekendDrops] Server stand-in on {server.BaseUrl} (seed {server.SeedPath}); Ctrl+C stops it");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) =>
            {
                // Keep the process alive long enough to stop listening cleanly.
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
            return 0;
        }
    }
}
