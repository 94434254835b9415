using System;
using System.Collections.Generic;
using System.Linq;
using PlayerIOClient;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Api = PlayerIOClient.PlayerIO;

// The engine stand-in is one process-wide loop, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The stand-in server in-process on free loopback ports, with its log kept.</summary>
sealed class TestServer : IDisposable
{
    public PlayerIOServer.Server Server;
    readonly List<string> log = new List<string>();
    readonly string seed;

    public TestServer(string seed = null)
    {
        this.seed = seed;
        Engine.Reset();
        Application.platform = RuntimePlatform.LinuxPlayer;
        Server = new PlayerIOServer.Server(0, 0, seed, Log);
        Api.ApiEndpoint = Server.ApiEndpoint;
    }

    void Log(string line) { lock (log) log.Add(line); }

    public bool Logged(string text) { return Count(text) > 0; }

    public int Count(string text) { lock (log) return log.Count(l => l.Contains(text)); }

    /// <summary>Stops the server, dropping every connection, and starts a new one on the same ports.</summary>
    public void Restart()
    {
        int api = Server.ApiPort, rooms = Server.RoomPort;
        Server.Dispose();
        Server = new PlayerIOServer.Server(api, rooms, seed, Log);
    }

    public void Dispose() { Server.Dispose(); }
}

static class Helpers
{
    public static void RunUntil(Func<bool> condition, float seconds = 15f)
    {
        Assert.True(Engine.RunUntil(condition, seconds), "condition not reached in " + seconds + "s of game time");
    }

    public static Client SignIn(string user)
    {
        Client client = null;
        PlayerIOError error = null;
        Api.Authenticate("game", "public", new Dictionary<string, string> { { "userId", user } }, null, c => client = c, e => error = e);
        RunUntil(() => client != null || error != null);
        Assert.Null(error);
        return client;
    }

    /// <summary>Joins a room; its messages are added to inbox on the main thread.</summary>
    public static Connection Join(Client client, string room, List<Message> inbox)
    {
        Connection connection = null;
        PlayerIOError error = null;
        client.Multiplayer.CreateJoinRoom(room, room, true, null, null, c => { connection = c; c.OnMessage += (s, m) => inbox.Add(m); }, e => error = e);
        RunUntil(() => connection != null || error != null);
        Assert.Null(error);
        return connection;
    }

    public static DatabaseObject Load(Client client, string table, string key)
    {
        DatabaseObject result = null;
        client.BigDB.LoadOrCreate(table, key, o => result = o);
        RunUntil(() => result != null);
        return result;
    }

    /// <summary>Stores a returning player's record, with every field the game reads, last saved at saved.</summary>
    public static void StoreRecord(TestServer server, string key, DateTime saved, int best = 0, int spins = 5)
    {
        DatabaseObject stored = Load(SignIn("checker"), "Leaderboard", key);
        stored.Set("coin", 10d).Set("chips", 1d).Set("powerups", 1d).Set("DateTime", saved).Set("Name", "Alice")
            .Set("NumberofSpins", spins).Set("numberofwin", 0).Set("numberofloose", 0).Set("totalplay", 0).Set("PlayersDestroyed", 0).Set("NumberOfCollected", best);
        stored.Save();
        RunUntil(() => server.Logged("SaveObjectChanges Leaderboard/" + key));
    }

    /// <summary>Builds the scene as the start does, against the server, and runs it until MainPage shows.</summary>
    public static LoginRegister StartGame(TestServer server, string id = "p1", string name = "Alice", string facebookId = null)
    {
        var login = SceneBuilder.Build(new Settings { ApiEndpoint = server.Server.ApiEndpoint, PlayerId = id, PlayerName = name, FacebookTestId = facebookId });
        RunUntil(() => Shown("MainPage"));
        return login;
    }

    /// <summary>Starts the game and presses Play; the match runs in the first four-player room.</summary>
    public static GamePlay StartMatch(TestServer server)
    {
        StartGame(server);
        Click("playonline");
        RunUntil(() => Shown("GamePlay"));
        return (GamePlay)Displayer.Instance.GetTargetViewer(typeof(GamePlay));
    }

    /// <summary>A second player, as a plain library client, in the match room at the given spot.</summary>
    public static Connection OtherPlayer(List<Message> inbox, float x = 30f, int plane = 0)
    {
        Connection other = Join(SignIn("p2"), SceneBuilder.FourRooms[0], inbox);
        other.Send("TargetPos", "p2", x, 3.6f, 0f, 0f, 0f, 0f, 1f);
        other.Send("SendDetail", "Bob", "p2", plane, "");
        return other;
    }

    public static bool Shown(string page) { return GameObject.Find(page + "View") != null; }

    public static void Click(string button) { GameObject.Find(button).GetComponent<Button>().onClick.Invoke(); }

    public static string Text(string name) { return GameObject.Find(name).GetComponent<Text>().text; }

    public static List<string> CaptureLog()
    {
        var lines = new List<string>();
        Debug.Output = l => { lock (lines) lines.Add(l); };
        return lines;
    }
}
