using UnityEngine;

/// <summary>The team indicator under a unit or a map object ("TeamIndicator"): which one it marks.</summary>
public class IndicatorManager : MonoBehaviour
{
    public GameObject battleUnit;
    public GameObject battleObject;
}
