using System.Xml.Serialization;

// A map object driven by a Lua script (the module scriptName of the game type gameType's content);
// it moves as a projectile does when its script's `projectile` is true, and only its owner's team
// sees it when its `secret` is true.
public class LuaObject : AbilityProjectileSerializable
{
    public string scriptName;
    // The hash of the game type whose scripts run; empty for the base content.
    public string gameType;

    LuaScript script;
    string loadedFor;

    [XmlIgnore]
    public LuaScript Script
    {
        get
        {
            string content = gameType ?? "";
            if (loadedFor != content)
            {
                loadedFor = content;
                script = string.IsNullOrEmpty(scriptName) ? null : LuaHost.For(content).Load(scriptName);
            }
            return script;
        }
    }

    public bool IsProjectile()
    {
        return Script != null && Script.Data("projectile").CastToBool();
    }

    public override bool SecretFromOtherTeams()
    {
        return Script != null && Script.Data("secret").CastToBool();
    }
}
