/// <summary>
/// A panel opened over a HUD menu that handles the back button itself while it is open.
/// </summary>
public interface HUDSubMenuInterface
{
    void OnBackPressed();
}
