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
    class Agent : PlayerIOAgent
    {
        public readonly List<Message> Received = new List<Message>();
        public override void ReceivedMessage(Message message) { Received.Add(message); }
    }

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
            a.Send("TargetPos", "a", 1.5f, 2f, -3f, 0f, 0.5f, 0f, 1f);
            RunUntil(() => inboxB.Any(m => m.Type == "PlayerPosition"));
            Message moved = inboxB.First(m => m.Type == "PlayerPosition");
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
        byte[] bytes = new byte[] { (byte)PlayerIOClient.Internal.ProtocolType.Binary }.Concat(stream.GetBytes()).ToArray();

        var agent = new Agent();
        foreach (byte b in bytes) agent.ReceivedBytes(new[] { b }, 0, 1);

        Assert.Equal(new[] { "all", "next" }, agent.Received.Select(m => m.Type));
        Assert.Equal(new object[] { "s", -1, 2u, 3L, 4.5f, 6.25, true, new byte[] { 7, 8 } }, agent.Received[0].ToArray());
    }

    [Fact]
    public void AJoinWithAKeyTheServerDidNotIssueIsRefused()
    {
        using (var server = new TestServer())
        {
            PlayerIOError refused = null;
            var endpoint = new IPEndPoint(IPAddress.Loopback, server.Server.RoomPort);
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

            client.Multiplayer.DevelopmentServer = new ServerEndpoint("127.0.0.1", refusedPort);
            PlayerIOError error = null;
            client.Multiplayer.CreateJoinRoom("match1", "match1", true, null, null, c => { }, e => error = e);
            RunUntil(() => error != null);
            Assert.Contains("Unable to connect", error.Message);

            client.Multiplayer.DevelopmentServer = null;
            client.Multiplayer.GameServerEndpointFilter = list => new[] { new ServerEndpoint("127.0.0.1", refusedPort) }.Concat(list).ToList();
            Connection joined = null;
            client.Multiplayer.CreateJoinRoom("match1", "match1", true, null, null, c => joined = c, e => error = e);
            RunUntil(() => joined != null);
        }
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
            agent.Attach(listener.AcceptSocket());
            byte[] request = Encoding.ASCII.GetBytes("GET /chat HTTP/1.1\r\nHost: server.example.com\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n");
            client.GetStream().Write(request, 0, request.Length);
            var reply = new StringBuilder();
            var buffer = new byte[1024];
            client.ReceiveTimeout = 5000;
            while (!reply.ToString().Contains("Sec-WebSocket-Accept"))
                reply.Append(Encoding.UTF8.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length)));
            Assert.Contains("HTTP/1.1 101 WebSocket Protocol Handshake", reply.ToString());
            Assert.Contains("Sec-WebSocket-Accept: s3pPLMBiTxaQ9kYGzzhZRbK+xOo=", reply.ToString());
            Assert.Equal(PlayerIOClient.Internal.ProtocolType.WebsocketRfc6544Binary, agent.ProtocolType);
            agent.Disconnect();
        }
        listener.Stop();

        var fresh = new Agent();
        var e = Assert.Throws<Exception>(() => fresh.ReceivedBytes(new byte[] { 0x7F }, 0, 1));
        Assert.Equal("Invalid protocol received", e.Message);
    }
}
