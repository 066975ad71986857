using UnityEngine;

// The shared behaviour of channelled casts, each playing the animation it was built with.
public class ChannelledCastPresenter : AbilityPresenter {
	readonly AnimationType animation;
	public ChannelledCastPresenter(AnimationType animation) {
		this.animation = animation;
	}

	// The same ability as held by the caster in the simulated future.
	protected static AbilityInstance Previewed(AbilityInstance ai, BattleSerializable future) {
		// abilityPos is treated as 1-based here, so slot 1 is index 0 in Abilities().
		return future.battleUnits[ai.parent.unitId].Abilities()[ai.abilityPos - 1];
	}
}
