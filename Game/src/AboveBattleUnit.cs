using UnityEngine;
using UnityEngine.UI;

/// <summary>The panel over a unit (in an AboveUnitCanvas): it keeps itself on screen above its unit and shows the unit's health.</summary>
public class AboveBattleUnit : MonoBehaviour
{
    /// <summary>How far above the unit's feet the panel is anchored, in world units.</summary>
    public const float heightAboveUnit = 2f;

    public GameObject battleUnit;
    /// <summary>Where the health is written, when the panel has such a text.</summary>
    public Text healthText;

    private void LateUpdate()
    {
        if (battleUnit != null && Camera.main != null)
        {
            transform.position = Camera.main.WorldToScreenPoint(battleUnit.transform.position + Vector3.up * heightAboveUnit);
        }
        BattleUnitManager bum = battleUnit != null ? battleUnit.GetComponent<BattleUnitManager>() : null;
        if (healthText != null && bum != null && bum.battleUnit != null)
        {
            healthText.text = Mathf.CeilToInt(bum.battleUnit.health).ToString();
        }
    }
}
