/// <summary>
/// A menu panel or popup: shows while showMe is set and its parent canvas is active. Once a menu that
/// was shown (showMe set in the scene, or a show call since) is hidden, it deactivates that canvas
/// (unless keepCanvasActive), so the panel is no longer found by GameObject.Find until it is shown
/// again (showing activates the canvas first). A menu never shown keeps its canvas active, scaled to
/// nothing, so the fields in it are still found by path (the matchmaking client looks up the join
/// panel's fields when it connects).
/// </summary>
public class MenuUIThing : PanelUIThing
{
    /// <summary>Leaves the canvas active when hidden: set where the canvas holds what the code finds by
    /// path at any time (the create-game canvas holds the settings manager).</summary>
    public bool keepCanvasActive;
    bool shown;

    void Awake()
    {
        shown = showMe;
    }

    public override void Show()
    {
        base.Show();
        shown = true;
    }

    public override void onHidden()
    {
        base.onHidden();
        if (!showMe && shown)
        {
            shown = false;
            transform.parent.gameObject.SetActive(keepCanvasActive);
        }
    }
}
