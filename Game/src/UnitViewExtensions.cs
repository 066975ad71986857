public static class UnitViewExtensions
{
    /// <summary>
    /// The unit's live <see cref="BattleUnitManager"/>, or null when it has no view.
    /// </summary>
    public static BattleUnitManager GetBattleUnitManager(this BattleUnitSerializable bus)
    {
        BattleManager manager = BattleManager._instance;
        // Checking the key first avoids the dictionary indexer throwing for a unit with no spawned
        // view. A missing battle instance also yields null.
        if (manager != null && manager.battleUnits.ContainsKey(bus.unitId))
        {
            return manager.battleUnits[bus.unitId].GetComponent<BattleUnitManager>();
        }
        return null;
    }
}
