/*
 * Describes one hosted game: port, settings, map, player count, host name and start flag are
 * serialized. The host id, secret, pending flag and both client links stay local.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
[SerializeAll]
public class LobbyGame : TyrantSerializable
{
	public int port;
	public GameSettings gs;
	public HexCellDataList gridData;
	public int numPlayers;
    public string hostName;
    public bool hasStarted;

	[NonSerialized][XmlIgnore][DoNotSerialize] public string hostId;
	[NonSerialized][XmlIgnore][DoNotSerialize] public string secret;
	[NonSerialized][XmlIgnore][DoNotSerialize] public bool pending;
	[NonSerialized][XmlIgnore][DoNotSerialize] public TyrantServerClient gameCreator;
	[NonSerialized][XmlIgnore][DoNotSerialize] public TyrantServerClient lobbyServer;

	public LobbyGame (int port, GameSettings gs, HexCellDataList gridData, TyrantServerClient gameCreator)
	{
		this.gs = gs;
		this.gridData = gridData;
		this.gameCreator = gameCreator;
		this.port = port;

		// Each game gets a fresh 16-character secret and host id; pending starts true.
		this.secret = Utility.CreatePassword (16);
		this.hostId = Utility.CreatePassword (16);
		this.pending = true;
		if (gameCreator != null) 
		{
			this.hostName = gameCreator.clientName;
		}
	}

	/// <summary>
	/// Leaves every field unset, including the secret and host id.
	/// </summary>
	public LobbyGame ()
	{

	}
}
