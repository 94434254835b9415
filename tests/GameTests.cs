/*
 * Runs the whole game scene against an in-process server and checks both what the UI shows and
 * what the server stores or logs. Each test opens a TestServer in a using block, and its
 * constructor resets the engine, so every test starts from a fresh loop and an empty database.
 * RunUntil advances game time and fails the test if its condition is not met within the limit.
 * Stored values are read back through a separate "checker" sign-in, so the checks see the server's
 * copy of a record and not the game's in-memory one.
 */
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
            // Waiting for this log line means the new record has been written; loading it any
            // earlier could return a record without its coin and Name fields.
            RunUntil(() => server.Logged("SaveObjectChanges Leaderboard/p1lodcash"));
            Assert.False(Shown("LoadingPage"));
            Assert.False(Shown("LoadResources"));
            Assert.Equal("Alice", GameObject.Find("nameInput").GetComponent<UnityEngine.UI.InputField>().text);
            PlayerDB db = PlayerProfile.Instance.playerdb;
            // The expected array is typed double? so that it compares element by element with the
            // pouch values: a new player gets 5000 coins, 100 tickets and 10 power-ups.
            Assert.Equal(new double?[] { 5000, 100, 10 }, new[] { db.coinpouch.GetPouch, db.ticketpouch.GetPouch, db.poweruppouch.GetPouch });

            // A record's key is the player id with "lodcash" appended, so player "p1" is stored as
            // "p1lodcash".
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
            // Assigning text does not raise onEndEdit, so the event is invoked by hand, as when
            // the player finishes editing the field.
            field.onEndEdit.Invoke("Zed");
            // The longer text matches only a save whose log line goes on to name the Name field,
            // so the first save, made at startup, does not end this wait.
            RunUntil(() => server.Logged("SaveObjectChanges Leaderboard/p1lodcash Name"));
            Assert.Equal("Zed", Load(SignIn("checker"), "Leaderboard", "p1lodcash").GetString("Name"));
        }
    }

    [Fact]
    public void TheLeaderboardListsPlayersWithAScoreBestFirst()
    {
        // Two seeded players with scores 70 and 30; the signed-in player has no stored record.
        string seed = "{\"Leaderboard\": {\"blodcash\": {\"Name\": \"Bob\", \"Id\": \"b\", \"NumberOfCollected\": 30}, \"clodcash\": {\"Name\": \"Carol\", \"Id\": \"c\", \"NumberOfCollected\": 70}}}";
        using (var server = new TestServer(seed))
        {
            // Asked for before the scene has signed in: the lobby connect it starts brings the board.
            LoginRegister login = SceneBuilder.Build(new Settings { ApiEndpoint = server.Server.ApiEndpoint, PlayerId = "p1", PlayerName = "Alice" });
            List<LeaderboardPacket> board = null;
            login.LoadLeaderboard(b => board = b);
            RunUntil(() => board != null);
            // Best first: 70 ranks above 30, whatever order the seed lists them in.
            Assert.Equal(new[] { "Carol", "Bob" }, board.Select(b => b.username));
            RunUntil(() => Shown("MainPage"));
            Click("leaderboardbtn");
            RunUntil(() => Shown("LeaderboardPage"));
            Assert.False(Shown("MainPage"));
            Assert.Equal("1. Carol 70", Text("row1"));
            Assert.Equal("2. Bob 30", Text("row2"));
            // Only the two seeded players get rows; the signed-in player's freshly created record
            // adds none.
            Assert.Null(GameObject.Find("row3"));
            Click("leaderboardback");
            // This is asserted without a wait, so going back to MainPage must happen within the
            // click itself.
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
            // The first press is expected to unmute, so every listed source must still be muted
            // after StartGame.
            Assert.All(sources, s => Assert.False(s.mute));
            Click("soundonoff");
            Assert.All(sources, s => Assert.True(s.mute));

            // CaptureLog redirects Debug output, so only lines logged from here on are collected.
            List<string> log = CaptureLog();
            // Share reads ServerNumberOfCollected, so that field is set directly and the score
            // never has to be reached in play.
            PlayerProfile.Instance.ServerNumberOfCollected = 42;
            Click("sharebtn");
            Assert.Contains(log, l => l.StartsWith("Share:") && l.Contains("got score of 42"));
        }
    }

    [Fact]
    public void PlayerDBKeepsItsPouchesAndItsLocalCopy()
    {
        // Engine.Reset is called here because this test builds no TestServer, whose constructor
        // would otherwise do it.
        Engine.Reset();
        var db = new PlayerDB(0, string.Empty, string.Empty, string.Empty, 0d, 0d, 0d);
        db.AddCoin(5000);
        db.AddChips(100);
        db.MinusChips(30);
        Assert.Equal(5000, db.coinpouch.GetPouch);
        // 100 tickets added, then 30 taken, leaves 70.
        Assert.Equal(70, db.ticketpouch.GetPouch);
        // 5001 is one more than the 5000 coins held, so MinusCoin throws instead of letting the
        // pouch go negative.
        Assert.Throws<Exception>(() => db.MinusCoin(5001));

        db.usernameaction("Alice");
        Assert.Contains("Player Data is saved", MyDebug.logstring);
        db.passwordaction("secret1");
        // The password must not appear anywhere in the serialized local copy kept in PlayerPrefs.
        Assert.DoesNotContain("secret1", PlayerPrefs.GetString("LocalDB"));
        PlayerDB local = new PlayerDB().getLocalPlayerDB();
        Assert.Equal("Alice", local.username);
        // The local copy read back still reports "0.00", so the 5000 added to the coin pouch does
        // not show up in it.
        Assert.Equal("0.00", local.GetCoin);

        // The log report keeps its last 1000 characters.
        for (int i = 0; i < 5; i++) MyDebug.Log(new string('x', 300));
        // Five 300-character lines give at least 1500 characters, which is more than the cap, so
        // exactly 1000 remain.
        Assert.Equal(1000, MyDebug.logreport.Length);
    }

    [Fact]
    public void TheLoginButtonSignsInWithFacebookAndOut()
    {
        using (var server = new TestServer())
        {
            StartGame(server, facebookId: "fb77");
            Click("loginbutton");
            // Once the login button is pressed, the lobby is joined under the account id "fb77"
            // and no longer "p1".
            RunUntil(() => server.Logged("Room Lobby joined by fb77"));
            Assert.Equal("Logout", Text("loginlabel"));
            Assert.Equal(1, PlayerPrefs.GetInt("FbLogin"));
            // The account's new record fills a new player record; one held is kept for another id.
            RunUntil(() => server.Logged("SaveObjectChanges Leaderboard/fb77lodcash"));
            PlayerDB account = PlayerProfile.Instance.playerdb;
            Assert.Equal(5000, account.coinpouch.GetPouch);
            // A second profile must update the PlayerDB already held, not replace it; Assert.Same
            // checks that it is the same instance.
            PlayerProfile.Instance.SetFacebookProfile("p1", "Alice");
            Assert.Same(account, PlayerProfile.Instance.playerdb);
            Assert.Equal("p1", account.facebookid);

            Click("loginbutton");
            // Logging out updates the label and resets FbLogin to 0 inside the click itself, with
            // no wait.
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
            // The index picked matches the button pressed: "plane2" selects 2.
            Assert.Equal(2, ((WeaponSelect)Displayer.Instance.GetTargetViewer(typeof(WeaponSelect))).currentIndex);
            Assert.True(Shown("MainPage"));
            Assert.False(Shown("WeaponSelect"));
        }
    }

    [Fact]
    public void ANewDayRefillsTheSpinsOnEverySignIn()
    {
        using (var server = new TestServer())
        {
            // Each key matches a sign-in that this test later makes. Each record is dated a day
            // back and holds 2 spins, so a refill to 5 can only come from the new-day rule.
            foreach (string key in new[] { "p1lodcash", "fb77lodcash", "g5lodcash" })
                StoreRecord(server, key, DateTime.Now.AddDays(-1), spins: 2);
            LoginRegister login = StartGame(server, facebookId: "fb77");
            PlayerDB db = PlayerProfile.Instance.playerdb;
            Assert.Equal(5, db.spinamount);

            // Spins are set to 0 first, so the wait that follows can only end through a new
            // refill.
            db.spinamount = 0;
            login.ConnectInLobby(login.fakeplayers[0], "HeliLobby2");
            RunUntil(() => db.spinamount == 5);

            db.spinamount = 0;
            login.ConnectByGooglePlus("5", "Gina", string.Empty, string.Empty);
            RunUntil(() => db.spinamount == 5);

            Click("loginbutton");
            // Logging out puts a new PlayerDB in place, so the wait checks the replacement object
            // and not the db held above.
            RunUntil(() => PlayerProfile.Instance.playerdb != db && PlayerProfile.Instance.playerdb.spinamount == 5);
        }
    }

    [Fact]
    public void BusyRoomsAreLeftOutAndWithNoneFreeOnlyTheLobbyIsJoined()
    {
        // Lobbies hold 21 to 23 users, the two-player rooms 2 and 3, and the four-player rooms
        // either 0 users with GameMode 1 or 41 users.
        string seed = "{\"LobbyRoomInfos\": {\"a\": {\"Room\": \"HeliLobby2\", \"Users\": 21}, \"b\": {\"Room\": \"Old1\", \"Users\": 22}, \"c\": {\"Room\": \"HeliLobby1\", \"Users\": 23}},"
            + " \"TwoRoomInfos\": {\"a\": {\"Room\": \"HeliTwo1\", \"Users\": 2}, \"b\": {\"Room\": \"HeliTwo2\", \"Users\": 3}},"
            + " \"FourRoomInfos\": {\"a\": {\"Room\": \"HeliFour1\", \"Users\": 0, \"GameMode\": 1}, \"b\": {\"Room\": \"HeliFour2\", \"Users\": 41}}}";
        using (var server = new TestServer(seed))
        {
            // Every lobby is busy: the first is joined all the same.
            LoginRegister login = StartGame(server);
            // HeliLobby1 is joined, even though the seed lists HeliLobby2 first.
            Assert.True(server.Logged("Room HeliLobby1 joined by p1"));

            List<string> log = CaptureLog();
            login.LoadTwoRoomInfos();
            // Waiting for the key load shows that the room list was fetched; the check below then
            // confirms that no two-player room was joined from it.
            RunUntil(() => server.Logged("LoadKeysFrom TwoRoomInfos"));
            Click("playonline");
            RunUntil(() => server.Logged("LoadKeysFrom FourRoomInfos"));
            // An extra second of game time gives any join that followed the lookup time to reach
            // the server before the absence checks.
            Engine.RunFor(1f);
            Assert.False(server.Logged("Room HeliTwo"));
            Assert.False(server.Logged("Room HeliFour"));
            // With no room free, pressing Play leaves the player on MainPage.
            Assert.True(Shown("MainPage"));
            Assert.DoesNotContain(log, l => l.StartsWith("Error:"));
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
            // With no TwoRoomInfos seeded, the first two-player room is joined.
            RunUntil(() => server.Logged("Room HeliTwo1 joined by p1"));
            login.ConnectInLobby(login.fakeplayers[0], "HeliLobby2");
            RunUntil(() => server.Logged("Room HeliLobby2 joined by p1"));

            // MenuPage is shown first, so the check below can confirm that joining the bingo room
            // hides it.
            Displayer.Instance.Display(typeof(MenuPage));
            login.ConnectBingoRoom("Bingo1");
            RunUntil(() => Shown("Lobby"));
            Assert.True(server.Logged("Room Bingo1 joined by p1"));
            Assert.False(Shown("MenuPage"));

            login.GetLeaderboardData();
            RunUntil(() => login.bdatas.Count > 0);
            // The player's own new record (5000 coins) is listed ahead of the seeded one (900).
            Assert.Equal(new[] { "Alice", "Bob" }, login.bdatas.Select(b => b.username));
            Assert.Equal(new[] { 5000d, 900d }, login.bdatas.Select(b => b.coin));
        }
    }
}
