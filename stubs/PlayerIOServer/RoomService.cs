// Stand-in for the game's server: rooms over TCP, through the client library's PlayerIOAgent on the
// accepting side. A join needs a one-use key from CreateJoinRoom. Lobbies only hold their players;
// other rooms send GetDetail to everyone when a player joins and relay the game's messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PlayerIOClient;
using PlayerIOClient.Internal;

namespace PlayerIOServer
{
    class RoomService : IDisposable
    {
        class Player : PlayerIOAgent
        {
            public RoomService Service;
            public string UserId, Room;
            public float X, Y, Z;

            public override void ReceivedMessage(Message message) { Service.received(this, message); }
            protected override void OnDisconnected() { Service.left(this); }
        }

        readonly TcpListener listener;
        readonly HashSet<string> lobbies;
        readonly Action<string> log;
        readonly Dictionary<string, KeyValuePair<string, string>> joinKeys = new Dictionary<string, KeyValuePair<string, string>>();
        readonly List<Player> players = new List<Player>();

        public RoomService(int port, IEnumerable<string> lobbyLines, Action<string> log)
        {
            lobbies = new HashSet<string>(lobbyLines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")));
            this.log = log;
            // The listener accepts connections from this machine only, unlike Player.IO, whose
            // rooms run on its hosted servers and are reached over the internet.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(accept) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>Closes the listener and every player's connection.</summary>
        public void Dispose()
        {
            listener.Stop();
            List<Player> all;
            lock (players) all = players.ToList();
            foreach (Player p in all) p.Disconnect();
        }

        public string IssueJoinKey(string user, string room)
        {
            string key = Guid.NewGuid().ToString("N");
            lock (joinKeys) joinKeys[key] = new KeyValuePair<string, string>(user, room);
            return key;
        }

        void accept()
        {
            while (true)
            {
                Socket socket;
                try { socket = listener.AcceptSocket(); }
                catch (Exception) { return; }
                new Player { Service = this }.Attach(socket);
            }
        }

        List<Player> inRoom(string room)
        {
            lock (players) return players.Where(p => p.Room == room).ToList();
        }

        void send(IEnumerable<Player> to, string type, params object[] values)
        {
            var message = new Message(type, values);
            foreach (Player p in to) p.Send(message);
        }

        void received(Player from, Message m)
        {
            if (from.Room == null)
            {
                join(from, m);
                return;
            }
            log("Room " + from.Room + " " + from.UserId + ": " + m);
            if (lobbies.Contains(from.Room)) return;
            List<Player> everyone = inRoom(from.Room);
            List<Player> others = everyone.Where(p => p != from).ToList();
            switch (m.Type)
            {
                case "TargetPos":
                    from.X = m.GetFloat(1); from.Y = m.GetFloat(2); from.Z = m.GetFloat(3);
                    send(others, "PlayerPosition", from.UserId, from.X, from.Y, from.Z, m.GetFloat(4), m.GetFloat(5), m.GetFloat(6), m.GetFloat(7));
                    break;
                case "SendDetail":
                    send(others, "SpawnPosition", from.UserId, from.X, from.Y, from.Z, m.GetInt(2), m.GetString(0), m.GetString(3));
                    break;
                case "BulletFireDestroy":
                    send(others, "BulletFireReceive", from.UserId, m.GetFloat(0), m.GetString(1));
                    break;
                case "MissileFireDestroy":
                    send(others, "MissileFireReceive", from.UserId, m.GetFloat(0), m.GetString(1));
                    break;
                case "MinusEnemyBroad":
                    send(everyone, "ReceiveMinusEnemyBroad", m.GetString(0), m.GetString(1), m.GetString(2));
                    break;
                case "LifeBar":
                    send(everyone, "ReceiveLifeBar", m.GetString(0), m.GetInt(1));
                    break;
                case "PlayerLife":
                    send(everyone, "ReceivePlayerLife", m.GetString(0));
                    break;
                case "DestroyID":
                    send(everyone, "ReceiveDestroyID", m.GetString(0));
                    break;
                case "Leave":
                    from.Room = "";
                    send(others, "LeaveGame", from.UserId);
                    break;
                default:
                    log("Room " + from.Room + ": dropped " + m.Type);
                    break;
            }
        }

        void join(Player player, Message m)
        {
            KeyValuePair<string, string> grant = default(KeyValuePair<string, string>);
            bool valid;
            lock (joinKeys)
            {
                valid = m.Type == Connection.JoinType && m.Count > 0 && m[0] is string && joinKeys.TryGetValue(m.GetString(0), out grant);
                if (valid) joinKeys.Remove(m.GetString(0));
            }
            if (!valid)
            {
                log("Room join refused: no valid join key");
                player.Send(new Message(Connection.JoinResultType, false, (int)ErrorCode.AccessDenied, "Invalid join key"));
                player.Disconnect();
                return;
            }
            player.UserId = grant.Key;
            player.Room = grant.Value;
            lock (players) players.Add(player);
            log("Room " + player.Room + " joined by " + player.UserId);
            player.Send(new Message(Connection.JoinResultType, true));
            if (!lobbies.Contains(player.Room)) send(inRoom(player.Room), "GetDetail");
        }

        void left(Player player)
        {
            lock (players) players.Remove(player);
            if (string.IsNullOrEmpty(player.Room)) return;
            log("Room " + player.Room + " left by " + player.UserId);
            if (!lobbies.Contains(player.Room)) send(inRoom(player.Room), "LeaveGame", player.UserId);
        }
    }
}
