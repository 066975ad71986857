/*
 * Component that exposes a single evaluateScrollbar flag and has an empty per-frame Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollableViewport : MonoBehaviour {

    public bool evaluateScrollbar = false;


    public void Update () {

    }
}
