/// <summary>
/// The menu that joining a lobby room hides.
/// </summary>
public class MenuPage : TargetBaseViewer<MenuPage>
{
}
