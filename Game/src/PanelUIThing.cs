/*
 * A UIThing shown only while its parent is active in the hierarchy and showMe is set; the base
 * rule is not consulted, and the other overrides only call the base.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelUIThing : UIThing {

    public bool showMe = false;

    public override void Start () {
        base.Start ();
    }

    public override bool ShouldShow() {
        return transform.parent.gameObject.activeInHierarchy && showMe;
    }

    public override void onHidden() {
        base.onHidden();
    }



    public override void Update () {
        base.Update ();
    }

}
