public class PrismRayPresenter : ChannelledCastPresenter
{
    /// <summary>
    /// Every cast step defaults to the flick stab; the overrides below only carve out the recast
    /// and release bookends.
    /// </summary>
    public PrismRayPresenter() : base(AnimationType.flickStab) { }

    // Do not play the casting flick during the materialize bookends.
    static bool Materializes(AbilityInstance ai)
    {
        return ai.recastingThisCast || ai.releasingChannelThisCast;
    }

    /// <summary>
    /// Plays the flick stab for every cast step except recasting and releasing the channel.
    /// </summary>
    public override void UnitAnimateOverride(AbilityInstance ai, BattleUnitManager bum)
    {
        if (Materializes(ai))
        {
            return;
        }
        base.UnitAnimateOverride(ai, bum);
    }

    protected override void RefreshAttackPreviewInternal(AbilityInstance ai, MoveDirection moveDirection, System.Collections.Generic.List<MiniEvent> whatWillHappen, BattleSerializable bs, GhostManager ghost)
    {
        // The preview tests the instance that Previewed returns for this battle state, so it can
        // skip a bookend even when the raw instance would not.
        if (Materializes(Previewed(ai, bs)))
        {
            return;
        }
        base.RefreshAttackPreviewInternal(ai, moveDirection, whatWillHappen, bs, ghost);
    }

    /// <summary>
    /// The tiles the ray is aimed at, taken from the ability's scripted aim.
    /// </summary>
    public override System.Collections.Generic.List<HexCoordinates> AimTiles(AbilityInstance ai, BattleSerializable bs)
    {
        // The aim comes only from the scripted aim, whatever the base presenter would compute.
        return ScriptedAimTiles(ai, bs);
    }
}
