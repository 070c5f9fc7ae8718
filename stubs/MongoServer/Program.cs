// Stands in for a MongoDB server: a small replacement for tests and local runs, keeps documents in memory.
using System;
using System.Threading;

namespace MongoServer
{
    public static class Program
    {
        // Usage: MongoServer [port]. Runs until killed or Ctrl+C; on a terminal, end of input (Ctrl+D) stops it too.
        // Redirected input is not watched, so a background run with stdin from /dev/null keeps going.
        public static void Main(string[] args)
        {
            using (var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 27017))
            {
                server.Start();
                Console.WriteLine("MongoServer listening on 127.0.0.1:" + server.Port);
                if (Console.IsInputRedirected)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
                while (Console.ReadLine() != null)
                {
                }
            }
        }
    }
}
