/*
 * Extension methods let an ability object's Lua script override its visuals: script data keys can
 * suppress or choose the model, choose the particle prefab directly or through a field of the
 * ability meta, and pick a special animation. Without a script every lookup is Nil, so the
 * MetaVisuals defaults apply.
 */
using MoonSharp.Interpreter;
using UnityEngine;

public static class AbilityObjectPresenter
{
	/// <summary>
	/// Returns Nil when aos is not a LuaObject or has no script, so callers only need to test the
	/// value's type.
	/// </summary>
	private static DynValue ScriptData(AbilityObjectSerializable aos, string name)
	{
        var ls = aos as LuaObject;
        if (ls != null && ls.Script != null)
        {
            return ls.Script.Data(name);
        }

        return DynValue.Nil;
	}

    public static GameObject ModelPrefab(this AbilityObjectSerializable aos, AbilityMeta am)
    {
        var val = ScriptData(aos, "model");
        // A false boolean means no model at all, a string names a prefab, and any other value
        // falls back to the meta's default model.
        if (val.Type == DataType.Boolean && !val.Boolean)
        {
            return null;
        }
        if (val.Type == DataType.String)
        {
            return MetaVisuals.Prefab(val.String);
        }
        return MetaVisuals.Model(am);
    }

	public static GameObject ParticlePrefab(this AbilityObjectSerializable aos, AbilityMeta am)
	{
        var sval = ScriptData(aos, "particle");
        if (sval.Type == DataType.String)
        {
            return MetaVisuals.Prefab(sval.String);
        }

        var pval = ScriptData(aos, "particleField");
        if (pval.Type == DataType.String)
        {
            // Indirection: the script names a field of am, and that field's value is the prefab
            // name; a non-string value becomes null through the as cast.
            return MetaVisuals.Prefab(am.Get(pval.String) as string);
        }
        return MetaVisuals.Particle(am);
	}

	public static void ObjectAnimateOverride(this AbilityObjectSerializable aos, AbilityObjectManager aom, float miniEventTiming)
	{
        var val = ScriptData(aos, "view");
        if (val.Type == DataType.String)
        {
            switch (val.String)
            {
                // Only the meteor view is handled, and it expects a child named Particle that
                // carries a MeteorHelper.
                case "meteor":
                    aom.gameObject.transform.Find("Particle").gameObject.GetComponent<MeteorHelper>().Animate(miniEventTiming);
                    break;
            }
        }
    }
}
