using System;
using System.Collections.Generic;
using System.Linq;
using PlayerIOClient;
using UnityEngine;
using Xunit;
using static Helpers;

public class GameTests
{
    [Fact]
    public void StartingTheSceneSignsInAndCreatesThePlayersRecord()
    {
        using (var server = new TestServer())
        {
            StartGame(server);
            RunUntil(() => server.Logged("SaveObjectChanges Leaderboard/p1lodcash"));
            Assert.False(Shown("LoadingPage"));
            Assert.False(Shown("LoadResources"));
            Assert.Equal("Alice", GameObject.Find("nameInput").GetComponent<UnityEngine.UI.InputField>().text);
            PlayerDB db = PlayerProfile.Instance.playerdb;
            Assert.Equal(new double?[] { 5000, 100, 10 }, new[] { db.coinpouch.GetPouch, db.ticketpouch.GetPouch, db.poweruppouch.GetPouch });

            DatabaseObject record = Load(SignIn("checker"), "Leaderboard", "p1lodcash");
            Assert.Equal(5000d, record.GetDouble("coin"));
            Assert.Equal("Alice", record.GetString("Name"));
        }
    }

    [Fact]
    public void ANewNameIsSavedToTheRecord()
    {
        using (var server = new TestServer())
        {
            StartGame(server);
            RunUntil(() => server.Logged("SaveObjectChanges Leaderboard/p1lodcash"));
            var field = GameObject.Find("nameInput").GetComponent<UnityEngine.UI.InputField>();
            field.text = "Zed";
            field.onEndEdit.Invoke("Zed");
            RunUntil(() => server.Logged("SaveObjectChanges Leaderboard/p1lodcash Name"));
            Assert.Equal("Zed", Load(SignIn("checker"), "Leaderboard", "p1lodcash").GetString("Name"));
        }
    }

    [Fact]
    public void TheLeaderboardListsPlayersWithAScoreBestFirst()
    {
        string seed = "{\"Leaderboard\": {\"blodcash\": {\"Name\": \"Bob\", \"Id\": \"b\", \"NumberOfCollected\": 30}, \"clodcash\": {\"Name\": \"Carol\", \"Id\": \"c\", \"NumberOfCollected\": 70}}}";
        using (var server = new TestServer(seed))
        {
            StartGame(server);
            Click("leaderboardbtn");
            RunUntil(() => Shown("LeaderboardPage"));
            Assert.False(Shown("MainPage"));
            Assert.Equal("1. Carol 70", Text("row1"));
            Assert.Equal("2. Bob 30", Text("row2"));
            Assert.Null(GameObject.Find("row3"));
            Click("leaderboardback");
            Assert.True(Shown("MainPage"));
        }
    }

    [Fact]
    public void TheSoundButtonTogglesEverySourceAndShareSendsTheScore()
    {
        using (var server = new TestServer())
        {
            StartGame(server);
            SoundManager sound = SoundManager.instance;
            var sources = new[] { sound.bg, sound.buttonsource, sound.destroysource, sound.missilesource, sound.helicoptersource, sound.bulletsource };
            Click("soundonoff");
            Assert.All(sources, s => Assert.False(s.mute));
            Click("soundonoff");
            Assert.All(sources, s => Assert.True(s.mute));

            List<string> log = CaptureLog();
            PlayerProfile.Instance.ServerNumberOfCollected = 42;
            Click("sharebtn");
            Assert.Contains(log, l => l.StartsWith("Share:") && l.Contains("got score of 42"));
        }
    }

    [Fact]
    public void PlayerDBKeepsItsPouchesAndItsLocalCopy()
    {
        Engine.Reset();
        var db = new PlayerDB(0, string.Empty, string.Empty, string.Empty, 0d, 0d, 0d);
        db.AddCoin(5000);
        db.AddChips(100);
        db.MinusChips(30);
        Assert.Equal(5000, db.coinpouch.GetPouch);
        Assert.Equal(70, db.ticketpouch.GetPouch);
        Assert.Throws<Exception>(() => db.MinusCoin(5001));

        db.usernameaction("Alice");
        Assert.Equal("Alice", new PlayerDB().getLocalPlayerDB().username);
    }

    [Fact]
    public void TheLoginButtonSignsInWithFacebookAndOut()
    {
        using (var server = new TestServer())
        {
            StartGame(server, facebookId: "fb77");
            Click("loginbutton");
            RunUntil(() => server.Logged("Room Lobby joined by fb77"));
            Assert.Equal("Logout", Text("loginlabel"));
            Assert.Equal(1, PlayerPrefs.GetInt("FbLogin"));
            RunUntil(() => server.Logged("LoadMulti Leaderboard/fb77lodcash"));

            Click("loginbutton");
            Assert.Equal("Login", Text("loginlabel"));
            Assert.Equal(0, PlayerPrefs.GetInt("FbLogin"));
        }
    }

    [Fact]
    public void TheChangeButtonLetsThePlayerPickAPlane()
    {
        using (var server = new TestServer())
        {
            StartGame(server);
            Click("changebtn");
            Assert.True(Shown("WeaponSelect"));
            Assert.False(Shown("MainPage"));
            Click("plane2");
            Assert.Equal(2, ((WeaponSelect)Displayer.Instance.GetTargetViewer(typeof(WeaponSelect))).currentIndex);
            Assert.True(Shown("MainPage"));
            Assert.False(Shown("WeaponSelect"));
        }
    }

    [Fact]
    public void LoginRegistersOtherJoinsReachTheirRooms()
    {
        string seed = "{\"Leaderboard\": {\"blodcash\": {\"Name\": \"Bob\", \"Id\": \"b\", \"coin\": 900.0, \"chips\": 5.0}}}";
        using (var server = new TestServer(seed))
        {
            LoginRegister login = StartGame(server);
            login.LoadTwoRoomInfos();
            RunUntil(() => server.Logged("Room HeliTwo1 joined by p1"));
            login.ConnectInLobby(login.fakeplayers[0], "HeliLobby2");
            RunUntil(() => server.Logged("Room HeliLobby2 joined by p1"));

            Displayer.Instance.Display(typeof(MenuPage));
            login.ConnectBingoRoom("Bingo1");
            RunUntil(() => Shown("Lobby"));
            Assert.True(server.Logged("Room Bingo1 joined by p1"));
            Assert.False(Shown("MenuPage"));

            login.GetLeaderboardData();
            RunUntil(() => login.bdatas.Count > 0);
            Assert.Equal(new[] { "Alice", "Bob" }, login.bdatas.Select(b => b.username));
            Assert.Equal(new[] { 5000d, 900d }, login.bdatas.Select(b => b.coin));
        }
    }
}
