/// <summary>
/// Logic of the Spatulamancer's passive: once the cursor has rested on a living enemy unit
/// that is locked into a premove or is mid-channel, that unit is revealed, spending the
/// passive of one living Spatulamancer on the player's team for the turn.
/// </summary>
public class SpatulamancyDivination
{
    public const float DWELL_SECONDS = 0.35f;

    float hoveredSince;

    /// <summary>True for a unit bearing the Spatulamancer passive.</summary>
    public static bool IsSpatulamancer(BattleUnitSerializable unit)
    {
        foreach (PassiveInstance passive in unit.passives)
        {
            if (passive.id == AbilityUtility.PassiveEnum.Spatulamancer)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sample the cursor: returns the unit that was divined, or -1.
    /// The dwell restarts whenever the hovered tile's unit changes (including to none);
    /// once the dwell elapses the divination is attempted.
    /// </summary>
    /// <param name="visibleTiles">The tiles the divination is limited to; null means
    /// unrestricted.</param>
    public int Hover(BattleSerializable bs,
                     System.Collections.Generic.IEnumerable<BattleUnitSerializable> playersUnits,
                     HexCoordinates hovered,
                     System.Collections.Generic.ICollection<HexCoordinates> visibleTiles,
                     float now)
    {
        BattleUnitSerializable hoveredUnit = hovered == null ? null : bs.GetUnitAtCoordinates(hovered);
        int hoveredId = hoveredUnit == null ? -1 : hoveredUnit.unitId;
        // A new unit under the cursor only restarts the clock. For example, moving onto a unit at
        // 2.0 returns -1 at once, still -1 at 2.3, and reaches Divine from 2.35 on.
        if (hoveredId != hoveredUnitId)
        {
            hoveredUnitId = hoveredId;
            hoveredSince = now;
            return -1;
        }
        if (hoveredId < 0 || now - hoveredSince < DWELL_SECONDS)
        {
            // An empty tile never divines, however long it is hovered.
            return -1;
        }
        // Once the dwell has elapsed, every later sample calls Divine again. The shown set is what
        // stops a second reveal of the same unit.
        return Divine(bs, playersUnits, hovered, visibleTiles);
    }

    /// <summary>
    /// Commit the reveal: spend a living teammate's passive on a new living enemy unit that
    /// is locked into a premove or is mid-channel. Returns that enemy's unit id, or -1 when
    /// nothing fires (no passivist free this turn, nothing on the tile qualifies, or the unit
    /// was already shown).
    /// </summary>
    /// <param name="visibleTiles">The visible tiles to gate the divination to; null for no restriction.</param>
    public int Divine(BattleSerializable bs,
                      System.Collections.Generic.IEnumerable<BattleUnitSerializable> playersUnits,
                      HexCoordinates hovered,
                      System.Collections.Generic.ICollection<HexCoordinates> visibleTiles)
    {
        BattleUnitSerializable passivist = null;
        // The first living, unspent Spatulamancer in enumeration order pays. Later ones stay free
        // for other targets.
        foreach (BattleUnitSerializable unit in playersUnits)
        {
            if (unit.health > 0f && IsSpatulamancer(unit) && !spent.Contains(unit.unitId))
            {
                passivist = unit;
                break;
            }
        }
        BattleUnitSerializable target = hovered == null ? null : bs.GetUnitAtCoordinates(hovered);
        // Failing here spends nothing, because the sets change only after every check has passed.
        if (passivist == null || target == null || target.health <= 0f || shown.Contains(target.unitId))
        {
            return -1;
        }
        // The target must be on another team, visible, and locked into a premove or a channel.
        if (bs.GetTeamFromUnit(target) == bs.GetTeamFromUnit(passivist) ||
            (visibleTiles != null && !visibleTiles.Contains(
                new HexCoordinates(target.gridX, target.gridZ))) ||
            (target.premove == null && target.currentlyChanneledAbility() == null))
        {
            return -1;
        }
        // The passivist's id and the target's id go into separate sets, so TurnEnded on one id
        // clears whichever entries that id holds.
        spent.Add(passivist.unitId);
        shown.Add(target.unitId);
        return target.unitId;
    }

    /// <summary>Frees the unit's spent passive and its reveal; returns whether it had been shown.</summary>
    public bool TurnEnded(int unitId)
    {
        spent.Remove(unitId);
        return shown.Remove(unitId);
    }

    /// <summary>Back to a fresh turn: nothing revealed, nothing spent.</summary>
    public void Forget()
    {
        spent.Clear();
        shown.Clear();
        hoveredUnitId = -1;
    }

    readonly System.Collections.Generic.HashSet<int> spent = new System.Collections.Generic.HashSet<int>();
    readonly System.Collections.Generic.HashSet<int> shown = new System.Collections.Generic.HashSet<int>();
    /// <summary>
    /// The -1 matches the id given to an empty tile, so hovering nothing right after construction
    /// or Forget does not restart the dwell.
    /// </summary>
    int hoveredUnitId = -1;
}
