/*
 * Tests the client library directly, with the game scene mostly left out. Some tests join rooms on
 * the in-process server and check message relay, refused joins, disconnect events and how
 * endpoints are chosen. Others feed bytes straight into an Agent, or attach one to a loopback
 * socket, to check how it picks a protocol from the first byte, rebuilds messages split across
 * reads, and handles the WebSocket handshake and frames. The binary helper produces the serialized
 * bytes these tests send and compare.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PlayerIOClient;
using PlayerIOClient.Internal;
using UnityEngine;
using Xunit;
using static Helpers;

public class RoomTests
{
    /// <summary>
    /// Records every message the agent parses, so the bytes fed in can be checked against the
    /// messages they produce.
    /// </summary>
    class Agent : PlayerIOAgent
    {
        public readonly List<Message> Received = new List<Message>();
        public override void ReceivedMessage(Message message) { Received.Add(message); }
    }

    /// <summary>
    /// Binding port 0 lets the system choose a free port; once the listener stops, nothing listens
    /// there, so a connection to it is expected to fail.
    /// </summary>
    static int closedPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public void AMessageOneClientSendsReachesTheOther()
    {
        using (new TestServer())
        {
            var inboxA = new List<Message>();
            var inboxB = new List<Message>();
            Connection a = Join(SignIn("a"), "match1", inboxA);
            Join(SignIn("b"), "match1", inboxB);
            // The other client receives this TargetPos as a PlayerPosition carrying the same
            // fields in the same order.
            a.Send("TargetPos", "a", 1.5f, 2f, -3f, 0f, 0.5f, 0f, 1f);
            RunUntil(() => inboxB.Any(m => m.Type == "PlayerPosition"));
            Message moved = inboxB.First(m => m.Type == "PlayerPosition");
            // Comparing ToArray also checks the types: the floats must arrive as floats.
            Assert.Equal(new object[] { "a", 1.5f, 2f, -3f, 0f, 0.5f, 0f, 1f }, moved.ToArray());
            Assert.True(a.Connected);
        }
    }

    [Fact]
    public void AMessageSplitAcrossReadsArrivesWhole()
    {
        var sender = new Serializer();
        var stream = new PositionalStream();
        sender.Serialize(new Message("all", "s", -1, 2u, 3L, 4.5f, 6.25, true, new byte[] { 7, 8 }), stream);
        sender.Serialize(new Message("next"), stream);
        // The first byte chooses the protocol, as the 0x7F case in the last test shows, so Binary
        // is put in front of the serialized messages.
        byte[] bytes = new byte[] { (byte)PlayerIOClient.Internal.ProtocolType.Binary }.Concat(stream.GetBytes()).ToArray();

        var agent = new Agent();
        // One byte per call means each message has to be rebuilt across a split at every possible
        // position.
        foreach (byte b in bytes) agent.ReceivedBytes(new[] { b }, 0, 1);

        Assert.Equal(new[] { "all", "next" }, agent.Received.Select(m => m.Type));
        // Each supported value type survives the round trip: string, int, uint, long, float,
        // double, bool and byte array.
        Assert.Equal(new object[] { "s", -1, 2u, 3L, 4.5f, 6.25, true, new byte[] { 7, 8 } }, agent.Received[0].ToArray());
    }

    [Fact]
    public void AJoinWithAKeyTheServerDidNotIssueIsRefused()
    {
        using (var server = new TestServer())
        {
            PlayerIOError refused = null;
            var endpoint = new IPEndPoint(IPAddress.Loopback, server.Server.RoomPort);
            // Connects straight to the room port with a key the server never issued; the refusal
            // comes through the callback that sets refused.
            new Connection(endpoint, "made-up-key", null, c => { }, e => { }, e => refused = e, false);
            RunUntil(() => refused != null);
            Assert.Equal(ErrorCode.AccessDenied, refused.ErrorCode);
        }
    }

    [Fact]
    public void ClosingTheServerRaisesOnDisconnectOnce()
    {
        using (var server = new TestServer())
        {
            Connection connection = Join(SignIn("a"), "match1", new List<Message>());
            int disconnects = 0;
            connection.OnDisconnect += (s, reason) => disconnects++;
            server.Server.Dispose();
            RunUntil(() => disconnects > 0);
            // Calling Disconnect after the server has closed must not raise the event a second
            // time; the half second lets any late event arrive before the count is checked.
            connection.Disconnect();
            Engine.RunFor(0.5f);
            Assert.Equal(1, disconnects);
            Assert.False(connection.Connected);
        }
    }

    [Fact]
    public void TheDevelopmentServerAndTheEndpointFilterDecideWhereTheJoinGoes()
    {
        using (new TestServer())
        {
            Client client = SignIn("a");
            int refusedPort = closedPort();

            // The development server takes the place of the normal endpoint, so the join goes to
            // the refused port and fails.
            client.Multiplayer.DevelopmentServer = new ServerEndpoint("127.0.0.1", refusedPort);
            PlayerIOError error = null;
            client.Multiplayer.CreateJoinRoom("match1", "match1", true, null, null, c => { }, e => error = e);
            RunUntil(() => error != null);
            Assert.Contains("Unable to connect", error.Message);

            // A host that does not resolve leaves no endpoint to try.
            client.Multiplayer.DevelopmentServer = null;
            error = null;
            // The filter replaces the server's endpoint list; a host that cannot resolve leaves it
            // empty.
            client.Multiplayer.GameServerEndpointFilter = list => new List<ServerEndpoint> { new ServerEndpoint("no-such-host.invalid", refusedPort) };
            client.Multiplayer.CreateJoinRoom("match1", "match1", true, null, null, c => { }, e => error = e);
            RunUntil(() => error != null);
            Assert.Contains("no endpoints", error.Message);

            // The refused endpoint is placed ahead of the real ones, and the join still succeeds,
            // so a failed endpoint is followed by the next in the list.
            client.Multiplayer.GameServerEndpointFilter = list => new[] { new ServerEndpoint("127.0.0.1", refusedPort) }.Concat(list).ToList();
            Connection joined = null;
            client.Multiplayer.CreateJoinRoom("match1", "match1", true, null, null, c => joined = c, e => error = e);
            RunUntil(() => joined != null);
        }
    }

    /// <summary>
    /// Serializes one message without the leading protocol byte, as it appears inside WebSocket
    /// frames.
    /// </summary>
    static byte[] binary(Message message)
    {
        var stream = new PositionalStream();
        new Serializer().Serialize(message, stream);
        return stream.GetBytes();
    }

    [Fact]
    public void AnAutoAgentAnswersAWebSocketUpgradeAndRefusesAnUnknownProtocol()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using (var client = new TcpClient())
        {
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            var agent = new Agent();
            // The accepted server-side socket is given to the agent, and the test plays the
            // browser at the other end.
            agent.Attach(listener.AcceptSocket());
            byte[] request = Encoding.ASCII.GetBytes("GET /chat HTTP/1.1\r\nHost: server.example.com\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n");
            client.GetStream().Write(request, 0, request.Length);
            var reply = new StringBuilder();
            var buffer = new byte[1024];
            // The 5 s read timeout stops the loop from blocking forever if no reply arrives; the
            // loop reads until the blank line that ends the headers.
            client.ReceiveTimeout = 5000;
            while (!reply.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
                reply.Append(Encoding.UTF8.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length)));
            Assert.StartsWith("HTTP/1.1 101 WebSocket Protocol Handshake\r\n", reply.ToString(), StringComparison.Ordinal);
            // The accept value is the one the WebSocket handshake derives from the key that was
            // sent.
            Assert.Contains("\r\nSec-WebSocket-Accept: s3pPLMBiTxaQ9kYGzzhZRbK+xOo=\r\n", reply.ToString());
            Assert.Equal(PlayerIOClient.Internal.ProtocolType.WebsocketRfc6544Binary, agent.ProtocolType);

            // The peer's masked frame carries a message; the agent's message comes back in a frame.
            byte[] hello = binary(new Message("hello", 5));
            byte[] mask = { 9, 8, 7, 6 };
            // 0x82 marks a final binary frame. The second byte sets the mask bit and holds the
            // length, which only works for payloads under 126 bytes. Each payload byte is XORed
            // with the mask byte at its index mod 4.
            byte[] frame = new byte[] { 0x82, (byte)(0x80 | hello.Length) }.Concat(mask).Concat(hello.Select((b, i) => (byte)(b ^ mask[i % 4]))).ToArray();
            client.GetStream().Write(frame, 0, frame.Length);
            // SpinWait polls in real time, because these bytes travel over a real socket and the
            // engine loop plays no part.
            Assert.True(SpinWait.SpinUntil(() => agent.Received.Count == 1, 5000));
            Assert.Equal("hello", agent.Received[0].Type);
            Assert.Equal(new object[] { 5 }, agent.Received[0].ToArray());
            agent.Send(new Message("back", "ok"));
            byte[] head = new byte[2];
            client.GetStream().ReadExactly(head, 0, 2);
            Assert.Equal(0x82, head[0]);
            // The second header byte is read as the length itself, so the agent's reply is
            // expected to be a short, unmasked frame.
            byte[] payload = new byte[head[1]];
            client.GetStream().ReadExactly(payload, 0, payload.Length);
            Assert.Equal(binary(new Message("back", "ok")), payload);
            agent.Disconnect();
        }
        listener.Stop();

        // A draft-76 frame: 0x00, the message's bytes in base64, 0xFF.
        var draft = new Agent();
        byte[] text = Encoding.ASCII.GetBytes(Convert.ToBase64String(binary(new Message("old", true))));
        // A leading protocol byte, then 0x00, the base64 text and 0xFF: that is text.Length + 3
        // bytes in all.
        draft.ReceivedBytes(new byte[] { (byte)PlayerIOClient.Internal.ProtocolType.WebsocketV76Base64, 0 }.Concat(text).Concat(new byte[] { 0xFF }).ToArray(), 0, text.Length + 3);
        Assert.Equal("old", draft.Received.Single().Type);

        var fresh = new Agent();
        // 0x7F matches no protocol, so the first byte fed to a new agent is rejected.
        var e = Assert.Throws<Exception>(() => fresh.ReceivedBytes(new byte[] { 0x7F }, 0, 1));
        Assert.Equal("Invalid protocol received", e.Message);
    }
}
