/*
 * Holds the API channel and per-user Yahoo state, and routes dialog requests through the shared
 * PlayerIO dialog call.
 */
using System.Collections.Generic;
using PlayerIOClient;

namespace PlayerIOClient.Internal
{
    class YahooCore : Yahoo
    {
        internal ApiChannel Channel;
        private YahooProfiles profiles;
        private YahooRelations relations;
        private string userToken;
        private YahooPayments payments;
        /// <summary>
        /// Forwards the dialog to PlayerIO.ShowDialog and relays its result only when a callback
        /// was given.
        /// </summary>
        internal static void ShowDialog(string dialog, Dictionary<string, string> arguments, ApiChannel channel, Callback<Dictionary<string, string>> callback)
        {
            PlayerIOClient.Internal.PlayerIO.ShowDialog(dialog, arguments, channel, delegate (Dictionary<string, string> result)
            {
                if (callback != null) callback(result);
            });
        }
    }
}
