// Stand-in for the game's server: the API over HTTP. Each request is POST <base>/<method id> with one
// message as its body; the reply is the frame the client's readHeader reads: an optional token
// block, a status byte, then the result or error message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PlayerIOClient;
using PlayerIOClient.Internal;

namespace PlayerIOServer
{
    class ApiService : IDisposable
    {
        readonly TcpListener listener;
        readonly Database database;
        readonly RoomService rooms;
        readonly Action<string> log;
        readonly Dictionary<string, string> users = new Dictionary<string, string>();

        public ApiService(int port, Database database, RoomService rooms, Action<string> log)
        {
            this.database = database;
            this.rooms = rooms;
            this.log = log;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(accept) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Dispose() { listener.Stop(); }

        void accept()
        {
            while (true)
            {
                Socket socket;
                try { socket = listener.AcceptSocket(); }
                catch (Exception) { return; }
                new Thread(() => serve(socket)) { IsBackground = true }.Start();
            }
        }

        void serve(Socket socket)
        {
            using (socket)
            {
                var request = new Http();
                var buffer = new byte[8192];
                int count;
                do
                {
                    try { count = socket.Receive(buffer); }
                    catch (Exception) { return; }
                    if (count <= 0) return;
                } while (!request.AddBytes(buffer, 0, count));

                byte[] reply = handle(request);
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n");
                try
                {
                    socket.Send(head);
                    socket.Send(reply);
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception) { }
            }
        }

        static T read<T>(Stream body) where T : IMessage, new()
        {
            // The client sends one zero byte in place of an empty message.
            return body.Length == 1 && body.ReadByte() == 0 ? new T() : MessageSerializer.Deserialize<T>(body);
        }

        byte[] handle(Http request)
        {
            string method = request.Resource.Substring(request.Resource.LastIndexOf('/') + 1);
            string token;
            request.Headers.TryGetValue("playertoken", out token);
            string user = null;
            lock (users) if (token != null) users.TryGetValue(token, out user);
            try
            {
                switch (method)
                {
                    case "13":
                        {
                            var args = read<ApiChannel.Dnet_PlayerAuthenticationRequest>(request.Body);
                            DataConverters.Convert(args.AuthenticationArguments).TryGetValue("userId", out user);
                            if (string.IsNullOrEmpty(user)) throw new PlayerIOError(ErrorCode.InvalidAuth, "Authentication needs a userId argument");
                            token = Guid.NewGuid().ToString("N");
                            lock (users) users[token] = user;
                            log("API Authenticate " + user);
                            return frame(token, new ApiChannel.Dnet_PlayerAuthenticationResult { Token = token, UserId = user });
                        }
                    case "50":
                        {
                            var args = read<ApiChannel.Dnet_WriteErrorRequest>(request.Body);
                            log("API WriteError " + args.Source + ": " + args.Error);
                            return frame(null, new ApiChannel.Dnet_WriteErrorResult());
                        }
                    case "27":
                        {
                            var args = read<ApiChannel.Dnet_CreateJoinRoomRequest>(request.Body);
                            signedIn(user);
                            log("API CreateJoinRoom " + user + " " + args.RoomId);
                            string key = rooms.IssueJoinKey(user, args.RoomId);
                            var endpoint = new ApiChannel.Dnet_Endpoint { Address = "127.0.0.1", Port = rooms.Port };
                            return frame(null, new ApiChannel.Dnet_CreateJoinRoomResult { RoomId = args.RoomId, JoinKey = key, Endpoints = new List<ApiChannel.Dnet_Endpoint> { endpoint } });
                        }
                    case "82":
                        {
                            var args = read<ApiChannel.Dnet_LoadMultiRequest>(request.Body);
                            signedIn(user);
                            log("API LoadMulti " + string.Join(",", (args.Objects ?? new List<ApiChannel.Dnet_ObjectProperties>()).Select(o => o.Table + "/" + o.Key)));
                            return frame(null, new ApiChannel.Dnet_LoadMultiResult { Objects = database.LoadMulti(args.Objects, args.LoadExisting) });
                        }
                    case "97":
                        {
                            var args = read<ApiChannel.Dnet_LoadKeysFromRequest>(request.Body);
                            signedIn(user);
                            log("API LoadKeysFrom " + args.Table + "/" + args.Index + " limit " + args.Limit);
                            return frame(null, new ApiChannel.Dnet_LoadKeysFromResult { Objects = database.LoadRange(args.Table, args.Index, args.StartIndexValue, args.StopIndexValue, args.Limit) });
                        }
                    case "88":
                        {
                            var args = read<ApiChannel.Dnet_SaveObjectChangesRequest>(request.Body);
                            signedIn(user);
                            List<string> versions = database.Save(args.Changesets, args.CreateIfMissing);
                            log("API SaveObjectChanges " + string.Join(",", (args.Changesets ?? new List<ApiChannel.Dnet_PropertySetMessage>()).Select(c => c.Table + "/" + c.Key + " " + string.Join(" ", (c.Changes ?? new List<ApiChannel.Dnet_ObjectProperty>()).Select(p => p.Name + (p.Value == null ? "-" : ""))))));
                            return frame(null, new ApiChannel.Dnet_SaveObjectChangesResult { Versions = versions });
                        }
                    default:
                        throw new PlayerIOError(ErrorCode.UnsupportedMethod, "Unknown API method " + method);
                }
            }
            catch (PlayerIOError e)
            {
                log("API error " + e.ErrorCode + ": " + e.Message);
                return frame(null, new ApiChannel.ErrorMessage { ErrorCode = (int)e.ErrorCode, Message = e.Message }, false);
            }
        }

        static void signedIn(string user)
        {
            if (user == null) throw new PlayerIOError(ErrorCode.AccessDenied, "Not signed in: no valid player token");
        }

        static byte[] frame(string token, IMessage message, bool success = true)
        {
            var output = new MemoryStream();
            if (token == null)
                output.WriteByte(0);
            else
            {
                byte[] t = Encoding.UTF8.GetBytes(token);
                output.WriteByte(1);
                output.WriteByte((byte)(t.Length >> 8));
                output.WriteByte((byte)t.Length);
                output.Write(t, 0, t.Length);
            }
            output.WriteByte(success ? (byte)1 : (byte)0);
            byte[] body = MessageSerializer.Serialize(message);
            output.Write(body, 0, body.Length);
            return output.ToArray();
        }
    }
}
