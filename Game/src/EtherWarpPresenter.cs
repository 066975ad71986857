using UnityEngine;

// Ether Warp darkens its caster while it casts and restores the colour when the
// follow-up animation plays.
public class EtherWarpPresenter : AbilityPresenter {
	public override void UnitAnimateOverride(AbilityInstance ai, BattleUnitManager bum) {
		base.UnitAnimateOverride(ai, bum);
		bum.ChangeColor(new Color(0f, 0f, 0f, 0.3f));
	}

	public override void NextGuyAnimate(AbilityInstance ai, EntityManager em) {
		base.NextGuyAnimate(ai, em);
		// currentAnimation is set together with the clip it starts, so the two stay in step.
		em.currentAnimation = AnimationType. CAST1;
		em.StartAnimation(AnimationType. CAST1.ToString(), 0f, 1f, 1f);
		em.ChangeColor(new Color(1f, 1f, 1f, 1f));
	}
}
