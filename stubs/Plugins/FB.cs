// Stand-in for the Facebook sign-in plug-in (Facebook.Unity): no Facebook service is reached. It
// signs in the local test identity the start was given, or reports a cancelled sign-in.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public class AccessToken
    {
        public string UserId { get; internal set; }
    }

    public interface ILoginResult
    {
        bool Cancelled { get; }
        string Error { get; }
        AccessToken AccessToken { get; }
    }

    public static class FB
    {
        class LoginResult : ILoginResult
        {
            public bool Cancelled { get; set; }
            public string Error { get; set; }
            public AccessToken AccessToken { get; set; }
        }

        /// <summary>The account id that a sign-in gives; none means every sign-in is cancelled.</summary>
        public static string TestUserId;

        public static bool IsLoggedIn { get; private set; }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            IsLoggedIn = !string.IsNullOrEmpty(TestUserId);
            callback(new LoginResult { Cancelled = !IsLoggedIn, AccessToken = IsLoggedIn ? new AccessToken { UserId = TestUserId } : null });
        }

        public static void LogOut()
        {
            IsLoggedIn = false;
        }
    }
}
