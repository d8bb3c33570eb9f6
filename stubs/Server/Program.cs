// Stand-in for the game's servers: the command line, `dotnet run --project stubs/Server -- <port> [dataDir]`.
using System;
using System.IO;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: GameServer <port> [dataDir]");
                return 2;
            }
            string dataDir = args.Length > 1 ? args[1] : DefaultDataDir();
            if (!Directory.Exists(dataDir))
            {
                Console.Error.WriteLine("No data folder: " + dataDir);
                return 2;
            }
            using (ServerHost host = ServerHost.Start(port, dataDir))
            {
                host.LogRequests = true;
                Console.WriteLine("Game server stand-in on " + host.BaseUrl + " (data: " + Path.GetFullPath(dataDir) + ")");
                host.Wait();
            }
            return 0;
        }

        /// <summary>stubs/Server/data under the current folder, else the data copied beside the program.</summary>
        public static string DefaultDataDir()
        {
            string inTree = Path.Combine("stubs", "Server", "data");
            return Directory.Exists(inTree) ? inTree : Path.Combine(AppContext.BaseDirectory, "data");
        }
    }
}
