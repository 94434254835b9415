/*
 * Player insight holding a channel and state, with a helper that copies a segment array into a
 * list and maps null to null.
 */
using System.Collections.Generic;

namespace PlayerIOClient.Internal
{
    internal class MyPlayerInsight : PlayerInsight
    {
        internal ApiChannel Channel;
        private ApiChannel.Dnet_PlayerInsightState state;

        internal static List<string> GetSegments(string[] playerInsightSegments)
        {
            return playerInsightSegments != null ? new List<string>(playerInsightSegments) : null;
        }
    }
}
