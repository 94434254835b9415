namespace XmlManagers
{
	/// <summary>
	/// The player's achievements, kept beside the session in LoginRegister.
	/// </summary>
	[System.Serializable]
	public class Achievements
	{
	}
}
