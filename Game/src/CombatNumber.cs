using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A floating number over a unit (damage, healing, notices), inside a CombatNumberCanvas. It keeps
/// <see cref="height"/> pixels above or below its unit on screen, counts its <see cref="timer"/>
/// (milliseconds, after <see cref="delay"/>) down while no move animation is running, and removes its
/// canvas when the time is up.
/// </summary>
public class CombatNumber : MonoBehaviour
{
    /// <summary>How the number relates to the local player: NONE for spectators, MINE when one of her units is involved.</summary>
    public enum Relevance { NONE, MINE, OTHERS }

    /// <summary>Opacity of numbers about other players' units, relative to the player's own.</summary>
    public const float othersAlpha = 0.5f;

    public float damage;
    public Relevance relevance;
    public Text damageText;
    public GameObject battleUnit;
    public int height;
    public float timer;
    public float delay;
    /// <summary>The container the number's canvas was made in.</summary>
    public GameObject container;

    /// <summary>The opacity the number is shown at when its unit is visible.</summary>
    public float ShownAlpha()
    {
        float alpha = MasterSettings.instance != null ? MasterSettings.instance.internalSettings.combatNumberAlpha : 1f;
        return relevance == Relevance.OTHERS ? alpha * othersAlpha : alpha;
    }

    private void LateUpdate()
    {
        if (battleUnit != null && Camera.main != null)
        {
            transform.position = Camera.main.WorldToScreenPoint(battleUnit.transform.position) + new Vector3(0, height, 0);
        }

        float milliseconds = Time.deltaTime * 1000f;
        if (delay > 0)
        {
            delay -= milliseconds;
            return;
        }
        // The number stays while the move it belongs to is still being shown.
        BattleManager bm = BattleManager._instance;
        if (bm != null && bm.sim != null && bm.sim.minimumMoveTimer > 0)
        {
            return;
        }
        timer -= milliseconds;
        if (timer <= 0)
        {
            Destroy(CanvasRoot());
        }
    }

    /// <summary>The number's canvas: its ancestor directly under the container (or its own object without one).</summary>
    private GameObject CanvasRoot()
    {
        Transform root = transform;
        if (container != null)
        {
            while (root.parent != null && root.parent != container.transform)
            {
                root = root.parent;
            }
        }
        return root.gameObject;
    }
}
