/*
 * Holds one leaderboard row: name, best hit and two account ids.
 */
using UnityEngine;


public class LeaderboardPacket
{
    public string username;
    public int maxhit;
    public string fbid;
    public string gplayid;

}
