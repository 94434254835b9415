/*
 * Carries room messages and runs one room connection. Message keeps an ordered list of values
 * checked by Serializer.CanSerialize and drops its cached binary encoding when values are added.
 * Connection opens the socket on a background thread and hands it to a private PlayerIOAgent
 * subclass. It then sends the protocol selection followed by the join message, and the agent feeds
 * received messages and the disconnect back into Connection. The first join result chooses between
 * the success and error callbacks, and other messages are queued to CallbackExecuter for
 * OnMessage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PlayerIOClient.Internal;

namespace PlayerIOClient
{
    /// <summary>
    /// A room message: its type and ordered values of the types the protocol carries (string, int,
    /// uint, long, float, double, bool, byte[]).
    /// </summary>
    public class Message : IEnumerable<object>
    {
        /// <summary>
        /// Wraps a whole array: Start is never assigned and stays 0, and Count is the array length.
        /// </summary>
        internal class Buffer
        {
            public readonly byte[] Array;
            public readonly int Start, Count;

            public Buffer(byte[] array)
            {
                Array = array;
                Count = array.Length;
            }
        }

        private readonly List<object> values = new List<object>();
        /// <summary>
        /// Add sets this back to null after appending, so a stored encoding does not outlive a
        /// change to the values.
        /// </summary>
        internal Buffer SerializedCache_Binary;

        public Message(string type, params object[] parameters)
        {
            Type = type;
            Add(parameters);
        }

        public string Type { get; private set; }
        public int Count { get { return values.Count; } }
        public object this[int index] { get { return values[index]; } }

        /// <summary>
        /// Checks values one at a time. When one is rejected, the exception leaves the earlier
        /// values of the same call already appended.
        /// </summary>
        public void Add(params object[] parameters)
        {
            foreach (object value in parameters)
            {
                if (!Serializer.CanSerialize(value))
                    throw new ArgumentException("Messages cannot carry " + (value == null ? "null" : value.GetType().Name) + " values");
                values.Add(value);
            }
            SerializedCache_Binary = null;
        }

        /// <summary>
        /// These casts unbox, which needs the exact stored type: a value added as an int and read
        /// with GetLong throws InvalidCastException.
        /// </summary>
        public string GetString(int index) { return (string)values[index]; }
        public int GetInt(int index) { return (int)values[index]; }
        public uint GetUInt(int index) { return (uint)values[index]; }
        public long GetLong(int index) { return (long)values[index]; }
        public float GetFloat(int index) { return (float)values[index]; }
        public double GetDouble(int index) { return (double)values[index]; }
        public bool GetBoolean(int index) { return (bool)values[index]; }
        public byte[] GetByteArray(int index) { return (byte[])values[index]; }

        public IEnumerator<object> GetEnumerator() { return values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return values.GetEnumerator(); }

        /// <summary>
        /// Prints the type followed by each value after a space; Message("move", 1, 2) prints "move
        /// 1 2".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder(Type);
            foreach (object value in values) sb.Append(" ").Append(value);
            return sb.ToString();
        }
    }

    public class ServerEndpoint
    {
        public ServerEndpoint(string address, int port)
        {
            Address = address;
            Port = port;
        }

        public string Address { get; set; }
        public int Port { get; set; }
    }

    public abstract class Multiplayer
    {
        /// <summary>
        /// When set, every room is joined on this server instead of the ones the API names.
        /// </summary>
        public ServerEndpoint DevelopmentServer { get; set; }
        public Func<List<ServerEndpoint>, List<ServerEndpoint>> GameServerEndpointFilter { get; set; }
        public bool UseSecureConnections { get; set; }

        public abstract void CreateJoinRoom(string roomId, string roomType, bool visible, Dictionary<string, string> roomData, Dictionary<string, string> joinData, Callback<Connection> successCallback, Callback<PlayerIOError> errorCallback);
    }

    public delegate void MessageReceivedEventHandler(object sender, Message e);
    public delegate void DisconnectEventHandler(object sender, string message);

    /// <summary>
    /// A joined room. Connects, selects the binary protocol, sends "join" with the join key and the
    /// join data (key, value, ...), and is connected once the server answers "playerio.joinresult"
    /// with true; false carries the error code and message. Messages and the disconnect reach their
    /// handlers on the main thread.
    /// </summary>
    public class Connection
    {
        internal const string JoinType = "join", JoinResultType = "playerio.joinresult";

        private readonly Agent agent;
        private readonly Callback<Connection> onConnected;
        private readonly Callback<PlayerIOError> onError;
        /// <summary>
        /// Set only by a successful join result. Until then, received treats a joinresult message
        /// as the answer to the join, and the flag also gates Connected.
        /// </summary>
        private bool joined;

        public event MessageReceivedEventHandler OnMessage;
        public event DisconnectEventHandler OnDisconnect;

        /// <summary>
        /// Returns at once; the blocking connect runs on a background thread, which does not keep
        /// the process alive. A SocketException closes the socket and reports only its error code
        /// through onSocketError. In that case the agent is never attached and onError is not
        /// called.
        /// </summary>
        internal Connection(IPEndPoint endpoint, string joinKey, Dictionary<string, string> joinData, Callback<Connection> onConnected, Callback<SocketError> onSocketError, Callback<PlayerIOError> onError, bool useSecureConnection)
        {
            this.onConnected = onConnected;
            this.onError = onError;
            agent = new Agent(this);
            new Thread(delegate ()
            {
                var socket = new Socket(endpoint.AddressFamily, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                try
                {
                    socket.Connect(endpoint);
                }
                catch (SocketException e)
                {
                    socket.Close();
                    onSocketError(e.SocketErrorCode);
                    return;
                }
                // The socket goes to the agent before anything is sent, and the protocol selection
                // goes out before the join message.
                agent.Attach(socket);
                agent.SendProtocolSelection(Internal.ProtocolType.Binary);
                // Join data follows the join key, flattened into pairs: key "k" with {a: "1"}
                // sends join "k", "a", "1".
                var join = new Message(JoinType, joinKey);
                if (joinData != null)
                    foreach (var pair in joinData) join.Add(pair.Key, pair.Value);
                agent.Send(join);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// True only after the join succeeded and while the agent still reports its socket as
        /// connected.
        /// </summary>
        public bool Connected { get { return joined && agent.Connected; } }

        public void Send(string type, params object[] parameters)
        {
            Send(new Message(type, parameters));
        }

        public void Send(Message message)
        {
            agent.Send(message);
        }

        /// <summary>
        /// Closes the connection; OnDisconnect is raised once.
        /// </summary>
        public void Disconnect()
        {
            agent.Disconnect();
        }

        /// <summary>
        /// A successful join calls onConnected directly, not through CallbackExecuter. A refusal
        /// reads the error code at index 1 and the message at index 2, reports them and closes the
        /// agent. In both cases the join result is not passed on to OnMessage.
        /// </summary>
        private void received(Message message)
        {
            if (!joined && message.Type == JoinResultType)
            {
                if (message.GetBoolean(0))
                {
                    joined = true;
                    onConnected(this);
                }
                else
                {
                    onError(new PlayerIOError((ErrorCode)message.GetInt(1), message.GetString(2)));
                    agent.Disconnect();
                }
                return;
            }
            // OnMessage is read when the queued callback runs, not when it is queued, so a handler
            // added in between still gets the message.
            CallbackExecuter.Enqueue(new CallbackExecuter.CallbackItem<Message> { Callback = m => { if (OnMessage != null) OnMessage(this, m); }, Value = message }, true);
        }

        private void disconnected()
        {
            // The reason passed to OnDisconnect is always the fixed text "Connection closed".
            CallbackExecuter.Enqueue(new CallbackExecuter.CallbackItem<string> { Callback = reason => { if (OnDisconnect != null) OnDisconnect(this, reason); }, Value = "Connection closed" }, true);
        }

        /// <summary>
        /// Routes the agent's overrides to this connection's private received and disconnected
        /// handlers.
        /// </summary>
        private class Agent : PlayerIOAgent
        {
            private readonly Connection owner;

            public Agent(Connection owner)
            {
                this.owner = owner;
            }

            public override void ReceivedMessage(Message message) { owner.received(message); }
            protected override void OnDisconnected() { owner.disconnected(); }
        }
    }
}
