/*
 * Checks the API channel end to end and in parts: sign-ins that succeed, are refused or reach a
 * closed port, the message serializer on nested, repeated and unknown fields, and login dialogs
 * sent through the page script. Tests that need a server open a TestServer in a using block and
 * wait for asynchronous results with RunUntil, which polls a captured callback value or the
 * server's log. The dialog test swaps static state, the JavaScript evaluator and the platform, and
 * puts the platform back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using PlayerIOClient;
using PlayerIOClient.Internal;
using UnityEngine;
using Xunit;
using Api = PlayerIOClient.PlayerIO;
using static Helpers;

public class ApiChannelTests
{
    [Fact]
    public void AuthenticateGivesAClientWhoseTokenGoesWithTheNextRequest()
    {
        using (var server = new TestServer())
        {
            Client client = SignIn("u1");
            // LoadMulti is refused without the player token that the sign-in reply carried.
            DatabaseObject record = Load(client, "Players", "u1");
            Assert.True(record.ExistsInDatabase);
            Assert.False(server.Logged("API error"));

            // This channel is built on the server's endpoint with no signed-in client, and it must
            // still deliver WriteError. RunUntil keeps polling the log until the line appears.
            new ApiChannel.UnityApiChannel(server.Server.ApiEndpoint).WriteError("game", "boom", null, null, null);
            RunUntil(() => server.Logged("API WriteError game: boom"));
        }
    }

    [Fact]
    public void RefusedAndUnreachableSignInsReachTheErrorCallback()
    {
        using (var server = new TestServer())
        {
            PlayerIOError refused = null;
            // Empty arguments carry no userId, so the server refuses the sign-in. The error comes
            // back through the error callback as InvalidAuth, and its message names the missing
            // field.
            Api.Authenticate("game", "public", new Dictionary<string, string>(), null, c => { }, e => refused = e);
            RunUntil(() => refused != null);
            Assert.Equal(ErrorCode.InvalidAuth, refused.ErrorCode);
            Assert.Contains("userId", refused.Message);

            // Binding to port 0 lets the system pick a free port, and stopping the listener at
            // once leaves nothing listening there. The sign-in below can reach no server on it, so
            // it reports NetworkIssue.
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Api.ApiEndpoint = "http://127.0.0.1:" + port + "/api";
            PlayerIOError unreachable = null;
            Api.Authenticate("game", "public", new Dictionary<string, string> { { "userId", "u1" } }, null, c => { }, e => unreachable = e);
            RunUntil(() => unreachable != null);
            Assert.Equal(ErrorCode.NetworkIssue, unreachable.ErrorCode);
        }
    }

    [Fact]
    public void NestedAndRepeatedFieldsRoundTrip()
    {
        // The last item sets every scalar field together and has no ValueType, so each field must
        // survive on its own. Index 300 is above 127, so its varint takes two bytes.
        var entry = new ApiChannel.Dnet_GenericBigDBEntry
        {
            ValueType = ApiChannel.PropertyType.Obj,
            ObjectProperties = new List<ApiChannel.Dnet_ObjectProperty>
            {
                new ApiChannel.Dnet_ObjectProperty { Name = "n", Value = new ApiChannel.Dnet_GenericBigDBEntry { ValueType = ApiChannel.PropertyType.Int, Int = -5 } },
                new ApiChannel.Dnet_ObjectProperty { Name = "list", Value = new ApiChannel.Dnet_GenericBigDBEntry
                {
                    ValueType = ApiChannel.PropertyType.Array,
                    ArrayProperties = new List<ApiChannel.Dnet_ArrayProperty>
                    {
                        new ApiChannel.Dnet_ArrayProperty { Index = 0, Value = new ApiChannel.Dnet_GenericBigDBEntry { ValueType = ApiChannel.PropertyType.Double, Double = 2.5 } },
                        new ApiChannel.Dnet_ArrayProperty { Index = 300, Value = new ApiChannel.Dnet_GenericBigDBEntry { String = "ünï", Float = 1.25f, Long = 1L << 40, UInt = 4000000000u, Bool = true, ByteArray = new byte[] { 0, 255 }, DateTime = 86400000 } },
                    }
                } },
            }
        };
        byte[] bytes = MessageSerializer.Serialize(entry);
        var back = MessageSerializer.Deserialize<ApiChannel.Dnet_GenericBigDBEntry>(new MemoryStream(bytes));

        Assert.Equal(-5, back.ObjectProperties[0].Value.Int);
        var items = back.ObjectProperties[1].Value.ArrayProperties;
        Assert.Equal(2.5, items[0].Value.Double);
        var last = items[1].Value;
        Assert.Equal(300, items[1].Index);
        // 86400000 is written as a long because Assert.Equal compares the boxed elements with
        // Equals, and a boxed int never equals a boxed long.
        Assert.Equal(new object[] { "ünï", 1.25f, 1L << 40, 4000000000u, true, 86400000L }, new object[] { last.String, last.Float, last.Long, last.UInt, last.Bool, last.DateTime });
        Assert.Equal(new byte[] { 0, 255 }, last.ByteArray);
    }

    [Fact]
    public void UnknownFieldsAreSkippedAndWrongWireTypesThrow()
    {
        var reply = new ApiChannel.Dnet_PlayerAuthenticationResult
        {
            Token = "t",
            UserId = "u",
            ShowBranding = true,
            PlayerInsightState = new ApiChannel.Dnet_PlayerInsightState { PlayersOnline = 3 },
            ApiSecurity = ApiChannel.ApiSecurityType.UseHttps,
        };
        // Fields 1 and 2 are strings in both messages; 3, 5 and 12 are unknown to the map.
        var map = MessageSerializer.Deserialize<ApiChannel.Dnet_StringStringMap>(new MemoryStream(MessageSerializer.Serialize(reply)));
        Assert.Equal("t", map.Key);
        Assert.Equal("u", map.Value);

        // Field 1 as a varint, where the map expects a string.
        Assert.Throws<ProtocolErrors.WireTypeException>(() => MessageSerializer.Deserialize<ApiChannel.Dnet_StringStringMap>(new MemoryStream(new byte[] { 0x08, 0x01 })));
    }

    [Fact]
    public void DialogsRunThePageScriptOnWebPlayersAndNowhereWithoutThem()
    {
        Engine.Reset();
        var scripts = new List<string>();
        // Each script the dialog would run on the page is added to the list instead of being run,
        // so the test can read the call and answer it.
        PlayerIOClient.Internal.PlayerIO.JavaScriptEvaluator = scripts.Add;
        var results = new List<Dictionary<string, string>>();
        try
        {
            Application.platform = RuntimePlatform.WindowsWebPlayer;
            Dialogs.ShowDialog("login", new Dictionary<string, string> { { "a", "b" } }, "token1", results.Add);
            string call = scripts[scripts.Count - 1];
            Assert.Contains("\"login\"", call);
            Assert.Contains("\"token1\"", call);
            // The reply must carry this 32-hex-digit id under the callback-id key so that Dialogs
            // can match it to the waiting dialog.
            string id = Regex.Match(call, "'([0-9a-f]{32})'").Groups[1].Value;
            string answer = StringDictionary.EncodeStringDictionary(new Dictionary<string, string> { { "___PlayerIO_Unity3D_CallbackID___", id }, { "userId", "u9" } });
            Dialogs.JavascriptPlayerIOCallback(answer);
            // The same answer sent twice still gives one result, because the first delivery uses
            // up the callback for that id.
            Dialogs.JavascriptPlayerIOCallback(answer);
            Assert.Single(results);
            Assert.Equal("u9", results[0]["userId"]);

            Application.platform = RuntimePlatform.LinuxPlayer;
            // On a desktop player there is no page script, so ShowDialog throws GeneralError at
            // once instead of calling back.
            var error = Assert.Throws<PlayerIOError>(() => Dialogs.ShowDialog("login", null, "token1", results.Add));
            Assert.Equal(ErrorCode.GeneralError, error.ErrorCode);
        }
        finally
        {
            // Platform is static and shared with other tests, so it is reset even when an
            // assertion fails.
            Application.platform = RuntimePlatform.LinuxPlayer;
        }
    }
}
