/// <summary>
/// Holds a friend's name and id; both stay null until assigned.
/// </summary>
public class Friend {
	public string friendname;
	public string friendid;
	public Friend () {
	}
}
