using System;
using System.Collections.Generic;
using System.Security.Cryptography;

/// <summary>
/// A set of custom rules as it is stored in the library and sent between players.
/// </summary>
[Serializable]
public class GameTypePackage : TyrantSerializable
{
    public string name;
    public string author;
    public string description;
    /// <summary>Lua scripts by module name (e.g. "abilities/luacasting_etherwarp"): they run in place of
    /// the base content's scripts of the same module.</summary>
    public List<SerializableEntry<string, string>> scripts = new List<SerializableEntry<string, string>>();

    /// <summary>The problems that keep the rules from loading; empty when they load.</summary>
    public List<string> Validate()
    {
        var problems = new List<string>();
        if (string.IsNullOrEmpty(name))
        {
            problems.Add("The rules have no name.");
        }
        return problems;
    }

    /// <summary>Hex SHA-256 of the package's serialized form.</summary>
    public string Hash()
    {
        return Convert.ToHexString(SHA256.HashData(ToByteArray())).ToLowerInvariant();
    }
}
