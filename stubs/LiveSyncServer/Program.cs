// Starts the live-sync server stand-in for a try: dotnet run --project stubs/LiveSyncServer [-- data.json [port]]
using System;
using System.IO;
using System.Threading;

namespace LiveSyncStub
{
    /// <summary>
    /// Starts <see cref="LiveSyncServer"/> with a school's data file (school.json beside the program by default).
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs until Ctrl+C.
        /// </summary>
        public static void Main(string[] args)
        {
            var file = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "school.json");
            using (var server = LiveSyncServer.FromFile(file))
            using (var stop = new ManualResetEventSlim())
            {
                server.Start(args.Length > 1 ? int.Parse(args[1]) : 0);
                Console.WriteLine($"Live-sync stand-in on {server.BaseUrl} (api_key={server.ApiKey}, api_secret={server.ApiSecret}); Ctrl+C stops it.");
                Console.CancelKeyPress += (_, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.Wait();
            }
        }
    }
}
