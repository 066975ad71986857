using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>A player in a battle and the units it commands.</summary>
[Serializable]
public class BattlePlayerSerializable : TyrantSerializable
{
	public int playerId;
	public string playerName;
	/// <summary>Kept on the server only: the battle state goes to every client.</summary>
	[XmlIgnore]
	public string playerSecret;
	public List<BattleUnitSerializable> units = new List<BattleUnitSerializable>();
}
