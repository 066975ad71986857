/// <summary>
/// Effect (buff and debuff) names.
/// </summary>
public static class EffectUtility
{
	public enum EffectEnum
	{
		Blind = 0,
		Techs,
	}
}
