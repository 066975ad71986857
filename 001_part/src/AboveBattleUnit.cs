using UnityEngine;

/// <summary>The panel over a unit (in an AboveUnitCanvas): it keeps itself on screen above its unit.</summary>
public class AboveBattleUnit : MonoBehaviour
{
    /// <summary>How far above the unit's feet the panel is anchored, in world units.</summary>
    public const float heightAboveUnit = 2f;

    public GameObject battleUnit;

    private void LateUpdate()
    {
        if (battleUnit != null && Camera.main != null)
        {
            transform.position = Camera.main.WorldToScreenPoint(battleUnit.transform.position + Vector3.up * heightAboveUnit);
        }
    }
}
