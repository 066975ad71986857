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
