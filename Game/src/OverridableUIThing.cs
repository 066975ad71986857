/*
 * Shows the UIThing only when showMe is set and the base rule also allows it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class OverridableUIThing : UIThing {

    public bool showMe = false;

    public override bool ShouldShow() {
        return showMe && base.ShouldShow ();
    }

}
