/// <summary>
/// A menu panel or popup: shows while showMe is set and its parent canvas is active; once hidden it
/// deactivates that canvas, so the panel is no longer found by GameObject.Find until it is shown
/// again (showing activates the canvas first).
/// </summary>
public class MenuUIThing : PanelUIThing
{
    public override void onHidden()
    {
        base.onHidden();
        if (!showMe)
        {
            transform.parent.gameObject.SetActive(false);
        }
    }
}
