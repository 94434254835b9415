// Stand-in for the game's server: starts the API and the rooms on 127.0.0.1 and runs until stopped.
using System;
using System.IO;

namespace PlayerIOServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int apiPort = 8090, roomPort = 8184;
            string seed = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--api": apiPort = int.Parse(args[i + 1]); break;
                    case "--rooms": roomPort = int.Parse(args[i + 1]); break;
                    case "--seed": seed = args[i + 1]; break;
                    default: Console.Error.WriteLine("usage: PlayerIOServer [--api PORT] [--rooms PORT] [--seed FILE.json]"); return 2;
                }
            }
            var server = new Server(apiPort, roomPort, seed == null ? null : File.ReadAllText(seed), Console.WriteLine);
            Console.WriteLine("API at http://127.0.0.1:" + server.ApiPort + "/api, rooms at 127.0.0.1:" + server.RoomPort);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }
    }

    /// <summary>The API, the database and the rooms, listening on 127.0.0.1 (port 0 picks a free one).</summary>
    public class Server : IDisposable
    {
        readonly ApiService api;
        readonly RoomService rooms;

        public Server(int apiPort, int roomPort, string seedJson, Action<string> log)
        {
            string here = AppContext.BaseDirectory;
            var database = new Database(File.ReadAllLines(Path.Combine(here, "indexes.txt")), seedJson);
            rooms = new RoomService(roomPort, File.ReadAllLines(Path.Combine(here, "lobbies.txt")), log);
            api = new ApiService(apiPort, database, rooms, log);
        }

        public int ApiPort { get { return api.Port; } }
        public int RoomPort { get { return rooms.Port; } }
        public string ApiEndpoint { get { return "http://127.0.0.1:" + ApiPort + "/api"; } }

        public void Dispose()
        {
            api.Dispose();
            rooms.Dispose();
        }
    }
}
