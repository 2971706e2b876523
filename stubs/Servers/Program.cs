// Stands in for the game's servers: starts them on 127.0.0.1 (port from the first argument, default 17080) until Ctrl+C or SIGTERM.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace CityMerge.Servers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = GameServers.DefaultPort;
            if (args.Length > 0 && !int.TryParse(args[0], out port)) {
                Console.Error.WriteLine("usage: Servers [port]   (0 picks a free port)");
                return 2;
            }
            using (GameServers servers = new GameServers().Start(port)) {
                Console.WriteLine("game servers listening on " + servers.BaseUrl);
                ManualResetEventSlim done = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); })) {
                    done.Wait();
                }
            }
            return 0;
        }
    }
}
