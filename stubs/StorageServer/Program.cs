// Replacement for the cloud object storage: the command line start of the folder server.
using System;
using System.Threading;

namespace StorageServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[1], out int port))
            {
                Console.Error.WriteLine("usage: StorageServer <folder> <port>");
                return 2;
            }
            using (var server = new Server(args[0], port))
            {
                Console.WriteLine("serving " + args[0] + " on http://127.0.0.1:" + port + "/ (Ctrl+C stops)");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.Wait();
            }
            return 0;
        }
    }
}
