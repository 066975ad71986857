using System.Collections.Generic;
using UnityEngine;

// Heavy Shot plays its cast animation as a channel: started on the first turn, held on
// the readied frame while it continues, and ended on release or fizzle. Its aimed ghost
// holds the readied frame too.
public class HeavyShotPresenter : AbilityPresenter {
	const AnimationType animation = AnimationType. CAST1;

	public override void UnitAnimateOverride(AbilityInstance ai, BattleUnitManager bum) {
		// Release or fizzle plays the END clip, the first turn plays from the start at half speed,
		// and a continuing channel holds the frame at 0.5.
		bum.currentAnimation = animation;
		if (ai.releasingChannelThisCast || ai.fizzlingChannelThisCast)
			bum.StartAnimation(animation + "END", 0f, 1f, 1f);
		else if (!ai.continuingChannelThisCast)
			bum.StartAnimation(animation.ToString(), 0f, 0.5f, 1f);
		else
			bum.FreezeAnimation(animation.ToString(), 0.5f);
	}

	protected override void RefreshAttackPreviewInternal(AbilityInstance ai, MoveDirection moveDirection,
			List<MiniEvent> whatWillHappen, BattleSerializable bs, GhostManager ghost) {
		base.RefreshAttackPreviewInternal(ai, moveDirection, whatWillHappen, bs, ghost);
		// On release or fizzle the ghost keeps the END pose set by the base preview instead of the
		// readied frame.
		if (!ai.releasingChannelThisCast && !ai.fizzlingChannelThisCast)
			ghost.FreezeAnimation(animation.ToString(), 0.5f);
	}
}
