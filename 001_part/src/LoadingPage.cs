/// <summary>
/// Shown while the player is signed in and the record loads.
/// </summary>
public class LoadingPage : TargetBaseViewer<LoadingPage>
{
}
