using System.Xml.Serialization;

// A map object driven by a Lua script; it moves as a projectile does when its script says so.
public class LuaObject : AbilityProjectileSerializable
{
    [XmlIgnore]
    public LuaScript Script;

    public bool IsProjectile()
    {
        throw new System.NotImplementedException("issue 6: whether a scripted object behaves as a projectile");
    }
}
