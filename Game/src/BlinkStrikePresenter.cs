using UnityEngine;

// Blink Strike darkens its caster while it casts and restores the colour when the
// follow-up animation plays.
public class BlinkStrikePresenter : AbilityPresenter {
	public override void UnitAnimateOverride(AbilityInstance ai, BattleUnitManager bum) {
		base.UnitAnimateOverride(ai, bum);
		// Dims to translucent black; NextGuyAnimate sets it back to opaque white.
		bum.ChangeColor(new Color(0f, 0f, 0f, 0.3f));
	}

	public override void NextGuyAnimate(AbilityInstance ai, EntityManager em) {
		base.NextGuyAnimate(ai, em);
		// currentAnimation is set together with the clip it starts, so the two stay in step.
		em.currentAnimation = AnimationType. ATTACK4;
		em.StartAnimation(AnimationType. ATTACK4.ToString(), 0f, 1f, 1f);
		em.ChangeColor(new Color(1f, 1f, 1f, 1f));
	}
}
