/// <summary>
/// Shown once a lobby room is joined.
/// </summary>
public class Lobby : TargetBaseViewer<Lobby>
{
}
