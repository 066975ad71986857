using System.Collections.Generic;

/// <summary>
/// Effect (buff and debuff) names, and how effects come and go: an ability puts one on a unit,
/// and each of that unit's turns counts its effects down.
/// </summary>
public static class EffectUtility
{
	public enum EffectEnum
	{
		/// <summary>Debuff: the unit sees only the tiles next to it (BattleVision).</summary>
		Blind = 0,
		/// <summary>Debuff: the mark Cinder Hand: Fire leaves.</summary>
		Techs,
	}

	/// <summary>
	/// Puts a new effect of that type on the unit for that many of its turns (0: without an end), a
	/// buff or a debuff as the effects table says, and shows it with an EffectAdjustment.
	/// </summary>
	public static Effect Apply(BattleSerializable bs, BattleUnitSerializable target, EffectEnum type, int turns, MiniEvent miniEvent)
	{
		var effect = new Effect();
		effect.effectType = type;
		effect.effectId = bs.NewEntityId();
		effect.turnsRemaining = turns;
		EffectMeta meta;
		bool buff = EffectsMeta.instance != null && EffectsMeta.instance.effectMap.TryGetValue(type, out meta) && meta.buff;
		SerializableDictionary<EffectEnum, List<Effect>> effects = buff ? target.buffs : target.debuffs;
		List<Effect> list;
		if (!effects.TryGetValue(type, out list))
		{
			list = new List<Effect>();
			effects.Add(type, list);
		}
		list.Add(effect);
		var adjustment = new EffectAdjustment();
		adjustment.parent = target;
		adjustment.effect = effect;
		BattleRules.TierTwo(miniEvent, adjustment);
		return effect;
	}

	/// <summary>The unit's turn counts its effects down: one whose turns run out goes.</summary>
	public static void CountDown(BattleUnitSerializable unit)
	{
		foreach (SerializableDictionary<EffectEnum, List<Effect>> effects in new[] { unit.buffs, unit.debuffs })
		{
			foreach (EffectEnum type in new List<EffectEnum>(effects.Keys))
			{
				List<Effect> list = effects[type];
				list.RemoveAll(effect => effect.turnsRemaining > 0 && --effect.turnsRemaining == 0);
				if (list.Count == 0)
				{
					effects.Remove(type);
				}
			}
		}
	}
}
