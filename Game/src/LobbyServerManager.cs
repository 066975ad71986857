/*
 * Connects the matchmaking client on start, then every frame copies game settings from whichever
 * component has them; when both do, the server's win because they are copied last.
 */
using UnityEngine;

public class LobbyServerManager : MonoBehaviour {

	public bool isInitialized;
	public GameSettings gameSettings;

	private TyrantMatchMakingLobbyClient client;
	public TyrantGameAndLobbyServer server;
	
	// Use this for initialization
	void Start () 
	{		
		isInitialized = false;
		client = GetComponent<TyrantMatchMakingLobbyClient>();
		server = GetComponent<TyrantGameAndLobbyServer>();
		client.ConnectToServer ();
	}
	
	void Update()
	{
		if (client.gameSettings != null) 
		{
			gameSettings = client.gameSettings;
		}

		if (server.gameSettings != null) 
		{
			gameSettings = server.gameSettings;
		}
	}
}
