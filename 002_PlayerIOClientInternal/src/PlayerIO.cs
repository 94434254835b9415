using System;
using System.Collections.Generic;
using PlayerIOClient.Internal;

namespace PlayerIOClient
{
    public delegate void Callback();
    public delegate void Callback<in T>(T value);

    public enum ErrorCode
    {
        UnsupportedMethod = 0,
        GeneralError = 1,
        InternalError = 2,
        AccessDenied = 3,
        InvalidAuth = 4,
        StaleVersion = 5,
        ArgumentOutOfRange = 6,
        CircularReference = 7,
        NetworkIssue = 8,
    }

    public class PlayerIOError : Exception
    {
        public readonly ErrorCode ErrorCode;

        public PlayerIOError(ErrorCode errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public override string ToString()
        {
            return "PlayerIOError code: " + ErrorCode + ", message: " + Message;
        }
    }

    public class PlayerIORegistrationError : PlayerIOError
    {
        public readonly string UsernameError, PasswordError, EmailError, CaptchaError;

        public PlayerIORegistrationError(ErrorCode errorCode, string message, string usernameError, string passwordError, string emailError, string captchaError)
            : base(errorCode, message)
        {
            UsernameError = usernameError;
            PasswordError = passwordError;
            EmailError = emailError;
            CaptchaError = captchaError;
        }
    }

    /// <summary>
    /// A signed-in player's way to the game's services.
    /// </summary>
    public class Client
    {
        internal Client(ApiChannel channel)
        {
            BigDB = new MyDB(channel);
            Multiplayer = new MultiplayerCore(channel);
        }

        public BigDB BigDB { get; private set; }
        public Multiplayer Multiplayer { get; private set; }
    }

    public class PlayerInsight { }
    public class Yahoo { }
    public class YahooProfiles { }
    public class YahooRelations { }
    public class YahooPayments { }

    public static class PlayerIO
    {
        /// <summary>
        /// The address of the API service that method ids are appended to; the start sets it.
        /// </summary>
        public static string ApiEndpoint;

        /// <summary>
        /// Signs in over a new API channel. New play codes from the reply are stored on the device,
        /// and the channel keeps the player token of the reply frame for every later request.
        /// </summary>
        public static void Authenticate(string gameId, string connectionId, Dictionary<string, string> authenticationArguments, string[] playerInsightSegments, Callback<Client> successCallback, Callback<PlayerIOError> errorCallback)
        {
            var channel = new ApiChannel.UnityApiChannel(ApiEndpoint);
            channel.Authenticate(gameId, connectionId, authenticationArguments, MyPlayerInsight.GetSegments(playerInsightSegments), "unity", null, PlayCodeStorage.GetPlayCodes(), delegate (ApiChannel.Dnet_PlayerAuthenticationResult result)
            {
                PlayCodeStorage.SetPlayCodes(result.NewPlayCodes);
                if (successCallback != null) successCallback(new Client(channel));
            }, errorCallback);
        }
    }
}

namespace PlayerIOClient.Internal
{
    static class PlayerIO
    {
        /// <summary>
        /// Runs page script in a web player (Application.ExternalEval there).
        /// </summary>
        public static Action<string> JavaScriptEvaluator;

        internal static void ShowDialog(string dialog, Dictionary<string, string> arguments, ApiChannel channel, Callback<Dictionary<string, string>> callback)
        {
            Dialogs.ShowDialog(dialog, arguments, channel.PlayerInsightToken, delegate (Dictionary<string, string> result) { callback(result); });
        }
    }
}
