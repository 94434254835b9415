/// <summary>
/// One leaderboard entry as read from the Leaderboard table.
/// </summary>
public class BoardData
{
	public string facebookid;
	public double coin;
	public double chips;
	public string username;
	public string imageurl;
}
