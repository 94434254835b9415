/*
 * Plays matches against the in-process server: StartMatch presses Play and returns the GamePlay
 * viewer, and the game then runs in the first four-player room. OtherPlayer adds a second player
 * as a plain library client in that room, and its inbox collects what the game sends. Tests drive
 * the game by sending that client's messages or pressing buttons, then wait on game state, UI text
 * or inbox contents. The got helper is the shared way to ask whether the game sent a given
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayerIOClient;
using UnityEngine;
using Xunit;
using static Helpers;

public class MatchTests
{
    /// <summary>
    /// Matches a message of the given type whose leading fields equal values in order; later fields
    /// are ignored. Equals on boxed values also compares type, so an int 9 does not match a stored
    /// float 9. Passing no values matches any message of that type, because All over an empty
    /// sequence is true.
    /// </summary>
    static bool got(List<Message> inbox, string type, params object[] values)
    {
        return inbox.Any(m => m.Type == type && values.Select((v, i) => v.Equals(m[i])).All(b => b));
    }

    [Fact]
    public void HoldingFireSpendsBulletsAndTheMissileButtonMissiles()
    {
        using (var server = new TestServer())
        {
            StartMatch(server);
            // A match starts with 50 bullets shown.
            Assert.Equal("50", Text("bulletText"));
            var button = GameObject.Find("bulletbutton").GetComponent<BulletButton>();
            button.OnPointerDown(null);
            // Holding fire for 1.05 s of game time should spend 3 to 5 bullets; the range allows
            // for where frame boundaries fall.
            Engine.RunFor(1.05f);
            button.OnPointerUp(null);
            int left = PlayerProfile.Instance.Bullet;
            Assert.InRange(left, 45, 47);
            // The label is checked only after another second, so it may be updated later than the
            // count.
            Engine.RunFor(1f);
            Assert.Equal(left.ToString(), Text("bulletText"));

            Click("missilebutton");
            Assert.Equal("9", Text("missileText"));

            List<string> log = CaptureLog();
            Click("rewardbtn");
            // With no rewarded ad available, the button is disabled and the reason is logged.
            Assert.False(GameObject.Find("rewardbtn").GetComponent<UnityEngine.UI.Button>().interactable);
            Assert.Contains(log, l => l.Contains("no rewarded video ad"));
        }
    }

    [Fact]
    public void ASecondPlayerAppearsMovesAndLeaves()
    {
        using (var server = new TestServer())
        {
            GamePlay gp = StartMatch(server);
            var inbox = new List<Message>();
            // Plane 1 is chosen here, so the test can check that the matching AIPlane1 model is
            // shown and AIPlane0 is not.
            Connection other = OtherPlayer(inbox, plane: 1);
            RunUntil(() => gp.ais.Count == 1);
            AI ai = gp.ais[0];
            Assert.Equal("p2", ai.aiid);
            Assert.Equal("Bob", Text("ainame"));
            Assert.NotNull(GameObject.Find("AIPlane1"));
            Assert.Null(GameObject.Find("AIPlane0"));
            // The game must announce itself to the newcomer: a SpawnPosition naming "p1", and one
            // that carries the name "Alice" at field 5.
            RunUntil(() => got(inbox, "SpawnPosition", "p1") && inbox.Any(m => m.Type == "SpawnPosition" && m.GetString(5) == "Alice"));

            // The three floats after the id give the position the AI is expected to move to; the
            // test allows up to 5 s for it to get within 0.1 units.
            other.Send("TargetPos", "p2", 60f, 3.6f, 10f, 0f, 0f, 0f, 1f);
            RunUntil(() => Vector3.Distance(ai.transform.position, new Vector3(60f, 3.6f, 10f)) < 0.1f, 5f);

            // A dropped connection leaves the room as "Leave" does.
            other.Disconnect();
            RunUntil(() => gp.ais.Count == 0);
            // When the AI leaves, its name label is removed too.
            Assert.Null(GameObject.Find("ainame"));
        }
    }

    [Fact]
    public void BulletsThatReachAnAircraftAreReported()
    {
        using (var server = new TestServer())
        {
            GamePlay gp = StartMatch(server);
            var inbox = new List<Message>();
            Connection other = OtherPlayer(inbox);
            RunUntil(() => gp.ais.Count == 1);
            // Puts p2 at x 30 and the height the helicopter flies at, and the extra second gives
            // the AI time to get there before firing starts.
            other.Send("TargetPos", "p2", 30f, 3.6f, 0f, 0f, 0f, 0f, 1f);
            Engine.RunFor(1f);

            var button = GameObject.Find("bulletbutton").GetComponent<BulletButton>();
            button.OnPointerDown(null);
            // A hit is reported with the target ("p2"), the weapon ("Bullet") and the shooter
            // ("p1").
            RunUntil(() => got(inbox, "ReceiveMinusEnemyBroad", "p2", "Bullet", "p1"), 5f);
            button.OnPointerUp(null);
        }
    }

    [Fact]
    public void HitsLowerHealthOncePerHalfSecondAndAtZeroThePlayerIsOut()
    {
        using (var server = new TestServer())
        {
            GamePlay gp = StartMatch(server);
            var inbox = new List<Message>();
            Connection other = OtherPlayer(inbox);

            other.Send("MinusEnemyBroad", "p1", "Bullet", "p2");
            // Two hits sent back to back lower health only once, from 10 to 9, because of the
            // half-second rule.
            other.Send("MinusEnemyBroad", "p1", "Bullet", "p2");
            RunUntil(() => got(inbox, "ReceiveLifeBar", "p1", 9));
            // 0.2 s later health is still 9, so the second hit was dropped and not merely delayed.
            Engine.RunFor(0.2f);
            Assert.Equal(9, gp.maxcounter);

            // The one this player shot reports its end: health comes back to full.
            other.Send("PlayerLife", "p1");
            RunUntil(() => gp.maxcounter == 10);

            // Waiting 0.5 s puts the missile outside the half-second window, so it counts: a
            // missile takes health straight to 0.
            Engine.RunFor(0.5f);
            other.Send("MinusEnemyBroad", "p1", "Missile", "p2");
            RunUntil(() => gp.maxcounter == 0);
            RunUntil(() => Shown("ResultScreen"), 3f);
            // The loss is reported to the shooter's side ("ReceivePlayerLife" for "p2"), followed
            // by "LeaveGame" for this player.
            RunUntil(() => got(inbox, "ReceivePlayerLife", "p2") && got(inbox, "LeaveGame", "p1"), 3f);
        }
    }

    [Fact]
    public void WithNoEnemiesTroopsComeAndAMissileDestroysOne()
    {
        using (var server = new TestServer())
        {
            GamePlay gp = StartMatch(server);
            // With no other player in the room, five troops appear within 10 s.
            RunUntil(() => gp.troopai.Count == 5, 10f);
            Vector3 heli = HelicopterControl.instance.transform.position;
            // Each troop spawns between 99 and 301 units from the helicopter.
            Assert.All(gp.troopai, t => Assert.InRange(Vector3.Distance(t.transform.position, heli), 99f, 301f));

            Click("missilebutton");
            RunUntil(() => Text("totalUserKilled") == "1", 5f);
            // The destroyed troop's slot becomes null and is not removed, so 4 of the 5 entries
            // remain non-null.
            Assert.Equal(4, gp.troopai.Count(t => t != null));
        }
    }

    [Fact]
    public void DiamondsScoreAndTheResultKeepsTheBetterScore()
    {
        using (var server = new TestServer())
        {
            // A returning player whose stored best is 1000.
            StoreRecord(server, "p1lodcash", DateTime.Now, best: 1000);

            GamePlay gp = StartMatch(server);
            var spawner = GameObject.Find("DiamondSpawner").GetComponent<DiamondSpawner>();
            // The spawner fills 500 slots within 6 s.
            RunUntil(() => spawner.diamondspawners.Count == 500, 6f);
            Vector3 heli = HelicopterControl.instance.transform.position;
            List<GameObject> diamonds = spawner.diamondspawners.Where(d => d != null).ToList();
            // Diamonds lie within 50 units of the helicopter on x and z; height is not checked.
            Assert.All(diamonds, d => Assert.True(Math.Abs(d.transform.position.x - heli.x) <= 50f && Math.Abs(d.transform.position.z - heli.z) <= 50f));

            int before = PlayerProfile.Instance.NumberOfCollected;
            // A diamond more than 5 units away is picked, so it cannot already be touching the
            // helicopter before it is moved.
            GameObject diamond = diamonds.First(d => Vector3.Distance(d.transform.position, heli) > 5f);
            diamond.transform.position = heli;
            Engine.RunFor(0.1f);
            // Unity's == reports a destroyed object as null, which shows that the pickup removed
            // the diamond.
            Assert.True(diamond == null);
            // Each diamond adds 5 to the score.
            int score = before + 5;
            Assert.Equal(score, PlayerProfile.Instance.NumberOfCollected);
            Assert.Equal(score.ToString(), Text("playerscore"));
            // The next spawn pass puts a new diamond in the picked one's place.
            RunUntil(() => spawner.diamondspawners.All(d => d != null), 6f);

            // Troop bullets lower maxcounter alone; the helicopter ends the match when it runs out.
            int saves = server.Count("SaveObjectChanges Leaderboard/p1lodcash");
            // Setting maxcounter to 0 directly ends the match just as running out of health does.
            gp.maxcounter = 0;
            RunUntil(() => Shown("ResultScreen"), 3f);
            Assert.Equal(score.ToString(), Text("bestscore"));
            Assert.Equal("0", Text("destroyunits"));
            RunUntil(() => server.Count("SaveObjectChanges Leaderboard/p1lodcash") > saves);
            Engine.RunFor(2.5f);
            // The extra 2.5 s lets any later saves land; the stored best must still be 1000,
            // because this match's score is lower.
            Assert.Equal(1000, Load(SignIn("checker"), "Leaderboard", "p1lodcash").GetInt("NumberOfCollected"));

            Click("okbutton");
            Assert.True(Shown("MainPage"));
            // Back on MainPage, this match's score is shown as the final score next to the stored
            // best of 1000.
            Assert.Equal("your final scores :- " + score, Text("currentGameText"));
            Assert.Equal("your best scores :- 1000", Text("best"));
        }
    }

    [Fact]
    public void AConnectionDroppedInAMatchJoinsTheSameRoomAgain()
    {
        using (var server = new TestServer())
        {
            StartMatch(server);
            string joined = "Room " + SceneBuilder.FourRooms[0] + " joined by p1";
            // The first join of the match room is counted, so a second count can only come from a
            // rejoin.
            RunUntil(() => server.Count(joined) == 1);
            // Restart drops every connection but keeps the same ports, so the game can reach the
            // new server at the same address.
            server.Restart();
            // Within 5 s the game must join the same room again.
            RunUntil(() => server.Count(joined) == 2, 5f);
        }
    }
}
