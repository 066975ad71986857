using System;

/// <summary>A unit's ultimate: an ability without a cooldown count on its button.</summary>
[Serializable]
public class UltimateInstance : AbilityInstance
{
}
