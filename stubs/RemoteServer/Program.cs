// Stand-in for the remote servers, not the real ones: see README, "Remote stand-in".
using System;
using System.IO;
using System.Threading;

namespace RemoteServer
{
    public static class Program
    {
        /// <summary>Serves until killed; the data folder is the first argument, else RemoteServerData beside the program.</summary>
        public static void Main(string[] args)
        {
            Server server = new Server(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RemoteServerData"));
            server.Start();
            Console.WriteLine("Remote stand-in on http://127.0.0.1:3050/ and :3051/, data in " + server.DataPath);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
