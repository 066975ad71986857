public class SlamPresenter : AbilityPresenter
{
	private const AnimationType animation = AnimationType.chryssalize;

	public override void UnitAnimateOverride(AbilityInstance ai, BattleUnitManager bum)
	{
		// Set before any branch, so the release, start and continue paths all record the same
		// current animation.
		bum.currentAnimation = AnimationType.chryssalize;
		// Releasing the channel plays the wind-down clip (chryssalizeEND);
		// fizzling gets the same clip.
		if (ai.releasingChannelThisCast || ai.fizzlingChannelThisCast)
		{
			bum.StartAnimation(AnimationType.chryssalize.ToString() + "END", 0f, 1f, 1f);
			return;
		}
		// Only a fresh cast starts the clip; a continuing channel falls through to the freeze
		// below.
		if (!ai.continuingChannelThisCast)
		{
			bum.StartAnimation(AnimationType.chryssalize.ToString(), 0f, 0.5f, 1f);
			return;
		}
		// Continuing the channel freezes the in-progress animation.
		bum.FreezeAnimation(AnimationType.chryssalize.ToString(), 0.5f);
	}

	protected override void RefreshAttackPreviewInternal(AbilityInstance ai, MoveDirection moveDirection, System.Collections.Generic.List<MiniEvent> whatWillHappen, BattleSerializable bs, GhostManager ghost)
	{
		base.RefreshAttackPreviewInternal(ai, moveDirection, whatWillHappen, bs, ghost);
		// Unless the channel is being released or fizzles, hold the ghost frozen.
		if (!ai.releasingChannelThisCast && !ai.fizzlingChannelThisCast)
		{
			// The ghost is held at 1, not the unit's 0.5, so the preview differs from the unit's
			// live pose.
			ghost.FreezeAnimation(AnimationType.chryssalize.ToString(), 1f);
		}
	}

}
