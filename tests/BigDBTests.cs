/*
 * Tests the database objects in three ways. Values saved through a signed-in client come back on
 * the next load, and later saves send only the keys that changed or were removed. A ranged load
 * follows index order within a limit. Without a server, the object refuses bad values and resolves
 * dotted paths. The server tests wait with RunUntil on the server's log or on a callback's result.
 */
using System;
using System.Linq;
using PlayerIOClient;
using Xunit;
using static Helpers;

public class BigDBTests
{
    [Fact]
    public void ValuesSavedAreLoadedBackAndLaterSavesSendOnlyTheChanges()
    {
        using (var server = new TestServer())
        {
            Client client = SignIn("u1");
            DatabaseObject record = Load(client, "Leaderboard", "k1");
            Assert.True(record.ExistsInDatabase);
            Assert.Equal(0, record.Count);

            var when = new DateTime(2026, 12, 13, 10, 20, 30, 456);
            record.Set("Name", "Ann").Set("Level", 3).Set("coin", 5000d).Set("DateTime", when);
            record.Save();
            RunUntil(() => server.Logged("SaveObjectChanges Leaderboard/k1 Name Level coin DateTime"));

            DatabaseObject again = Load(client, "Leaderboard", "k1");
            Assert.Equal("Ann", again.GetString("Name"));
            Assert.Equal(3, again.GetInt("Level"));
            Assert.Equal(5000d, again.GetDouble("coin"));
            Assert.Equal(when, again.GetDateTime("DateTime"));

            // Only Level changes and Name is removed, so the next log line names just those two,
            // with Name- for the removed key.
            again.Set("Level", 4).Remove("Name");
            again.Save();
            RunUntil(() => server.Logged("SaveObjectChanges Leaderboard/k1 Level Name-"));
            DatabaseObject third = Load(client, "Leaderboard", "k1");
            Assert.Equal(4, third.GetInt("Level"));
            Assert.Equal("none", third.GetString("Name", "none"));
        }
    }

    [Fact]
    public void LoadRangeGivesTheTableInIndexOrderWithinTheLimit()
    {
        string seed = "{\"Leaderboard\": {\"a\": {\"NumberOfCollected\": 5}, \"b\": {\"NumberOfCollected\": 50}, \"c\": {\"NumberOfCollected\": 20}, \"d\": {\"Name\": \"D\"}}}";
        using (new TestServer(seed))
        {
            Client client = SignIn("u1");
            DatabaseObject[] rows = null;
            // Null bounds span the whole Rank index, and the limit of 2 keeps its first two rows:
            // b with 50 and c with 20, highest count first.
            client.BigDB.LoadRange("Leaderboard", "Rank", null, null, null, 2, r => rows = r);
            RunUntil(() => rows != null);
            Assert.Equal(new[] { "b", "c" }, rows.Select(r => r.Key));
            Assert.Equal(new[] { 50, 20 }, rows.Select(r => r.GetInt("NumberOfCollected")));
        }
    }

    [Fact]
    public void TheCoreRefusesBadValuesAndFollowsDeepPaths()
    {
        var obj = new DatabaseObject();
        Assert.Equal(ErrorCode.CircularReference, Assert.Throws<PlayerIOError>(() => obj.Set("self", obj)).ErrorCode);
        Assert.Equal(ErrorCode.ArgumentOutOfRange, Assert.Throws<PlayerIOError>(() => obj.Set("when", DateTime.MinValue)).ErrorCode);
        // A fresh object was never loaded, so saving it fails with a message that the object must
        // exist in the database.
        Assert.Contains("exists in the database", Assert.Throws<PlayerIOError>(() => obj.Save()).Message);

        obj.Set("coin", 1.5);
        Assert.Throws<PlayerIOError>(() => obj.GetInt("coin"));
        // Assert.Throws matches the exact type, so a missing key read without a default throws a
        // plain Exception. A double read as an int gives PlayerIOError instead.
        Assert.Throws<Exception>(() => obj.GetInt("missing"));
        Assert.Equal(7, obj.GetInt("missing", 7));

        // A dotted key is a path: setting a.b.c creates nested objects, and both GetString and
        // TryGetValue follow the same path.
        obj.Set("a.b.c", "deep");
        Assert.Equal("deep", obj.GetString("a.b.c"));
        object found;
        Assert.True(obj.TryGetValue("a.b.c", out found));
        Assert.Equal("deep", found);
    }
}
