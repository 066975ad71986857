/*
 * Holds one team's type, its players and its active and locked flags, both false on creation. It
 * can report whether the team's ready players field a given job or archetype. Both checks ignore
 * units of players who aren't ready, and archetypes come from the shared JobsMeta.instance job
 * map.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using UnityEngine;
using System.Linq;

[Serializable]
[SerializeAll]
public class LobbyTeam : TyrantSerializable
{
	public TeamUtility.TeamType teamType;
	
	[XmlArray("players")]
	[XmlArrayItem("player")]
	public List<LobbyPlayer> teamPlayers;
	public bool active;
	public bool locked;
	
	public LobbyTeam ()
	{
		teamPlayers = new List<LobbyPlayer>();
		active = false;
		locked = false;
	}

	/// <summary>
	/// Chains to the parameterless constructor so the player list and flags are set up too.
	/// </summary>
	public LobbyTeam (TeamUtility.TeamType teamType) : this ()
	{
		this.teamType = teamType;
	}

	// check if the team contains a character from the specified archetype
	public bool ContainsArchetype(JobUtility.ArchetypeEnum archetype)
	{
		foreach (LobbyPlayer teamPlayer in this.teamPlayers)
		{						
			foreach (LobbyUnit unit in teamPlayer.lobbyUnits)
			{	
				if (JobsMeta.instance.jobMap[unit.job].archetype.Equals(archetype))
				{
					if (teamPlayer.isReady)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	// check if any character on the team is the specified job
	public bool ContainsJob(JobUtility.JobEnum job)
	{
		foreach (LobbyPlayer teamPlayer in this.teamPlayers)
		{						
			foreach (LobbyUnit unit in teamPlayer.lobbyUnits)
			{	
				if (unit.job.Equals(job))
				{
					if (teamPlayer.isReady)
					{
						return true;
					}
				}
			}
		}
		return false;
	}
}
