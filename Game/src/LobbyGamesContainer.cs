/*
 * Serializable list of lobby games, written as lobbyGame elements inside lobbyGameList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

[Serializable]
[SerializeAll]
public class LobbyGamesContainer : TyrantSerializable
{
	[XmlArray("lobbyGameList"), XmlArrayItem("lobbyGame")]
	public List<LobbyGame> lobbyGameList;

	public LobbyGamesContainer ()
	{
		lobbyGameList = new List<LobbyGame> ();
	}
}
