using System.Collections.Generic;
using PlayerIOClient;

namespace PlayerIOClient.Internal
{
    class YahooCore : Yahoo
    {
        internal PlayerIOChannel Channel;
        private YahooProfiles profiles;
        private YahooRelations relations;
        private string userToken;
        private YahooPayments payments;
        /// <summary>
        /// Shows the dialog through the channel's apiChannel. A null callback is allowed, and then
        /// the dialog result is dropped.
        /// </summary>
        internal static void ShowDialog(string dialog, Dictionary<string, string> arguments, PlayerIOChannel channel, Callback<Dictionary<string, string>> callback)
        {
            PlayerIOClient.Internal.PlayerIO.ShowDialog(dialog, arguments, channel.apiChannel, delegate (Dictionary<string, string> result)
            {
                if (callback != null) callback(result);
            });
        }
    }
}
