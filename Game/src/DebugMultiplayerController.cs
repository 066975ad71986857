/*
 * Debug overlay for multiplayer battles. PreInit finds the settings and UI widgets and wires the
 * fog toggle. Init finds the battle manager, the scoreboard and, when present, the lobby client.
 * Every frame, Update writes simulation state into the texts and pushes the speed, drain and fog
 * inputs back into settings. Update does nothing until Init has set bm. On quit, the game logs are
 * shipped together with map data.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using System.Text;

public class DebugMultiplayerController : MonoBehaviour, IBattleComponent {
	
	// This scene is for debugging multiplayer related things

	public MasterSettings masterSettings;
	
	/// <summary>
	/// This stays null when no "Clients" object exists, and Update checks for that.
	/// </summary>
	public TyrantGameAndLobbyClient tglc;
	public BattleManager bm;

	public Text MTL;
	public Text phase;
	public Text turn;
	public Text serverMessage;
	public Text miniEventCounter;
	public Toggle fogToggle;

	public InputField turnNumber;
	public InputField speedNumber;
	public InputField drainNumber;

	public bool lastFogToggle;
	/// <summary>
	/// Flipped by FreezeMTLButton. While it is true, Update overwrites minimumMoveTimer with 1000
	/// every frame.
	/// </summary>
	public bool mtlFrozen;
	public ScoreboardManager scoreboardManager;

	public void Init(){
		bm = GameObject.Find("LevelManager").GetComponent<BattleManager>();
		scoreboardManager=GameObject.Find("UIManager/UICanvas/Scoreboard").GetComponent<ScoreboardManager>();
		GameObject clients = GameObject.Find("Clients");
		if(clients != null) {
			tglc = clients.GetComponent<TyrantGameAndLobbyClient>();
		}
	}

	// Update is called once per frame
	public void Update() {		
		if( bm != null ) {
			// The format string is "n" plus the rounding place. For example, 2 gives "n2", which
			// shows two decimals with group separators.
			MTL.text = bm.sim.minimumMoveTimer.ToString("n"+masterSettings.userSettings.combatNumberRoundingPlace);
			MTL.color = Color.black;

			phase.text = bm.battleData.levelPhase.ToString();
			turn.text = bm.battleData.turnCounter.ToString();

			if(tglc!=null){
				serverMessage.text = tglc.lastServerAction + "";
			}

			if(mtlFrozen){
				bm.sim.minimumMoveTimer = 1000;
			}

			miniEventCounter.text = bm.miniEventPos + "";

			// These run every frame, so the input text is applied continuously. Text that does not
			// parse leaves the setting unchanged.
			SpeedButton();
			DrainButton();
			// The toggle is inverted: when it is on, fog of war is off.
			masterSettings.gameSettings.fogOfWar = !fogToggle.isOn;
			// The scoreboard is hidden each frame and re-shown only while the key is held and unit
			// data exists, so releasing the key hides it.
			scoreboardManager.showMe = false;
			if(bm.battleData.scoreboard.unitData!=null&&bm.battleData.scoreboard.unitData.Count>0&&Input.GetKey(masterSettings.userSettings.keyMappings.scorescreen)){
                scoreboardManager.showMe=true;
            }

		}
	}
	
	public void ResetBattle() {

	}

	private void OnApplicationQuit(){
		if(bm!=null&&bm.debugLog!=null){
			bm.debugLog.Log("being destroyed...");
		}
		Debug.Log("being destroyed");
		SendGameLogs(true);
	}

	public  void SendGameLogs(bool sendMapData){

		// The name defaults to "server", becomes "testrunner" in the GameRunner scene, and becomes
		// the local player's lowercased name whenever a PlayerController has a player (not a spectator).
		string playerName = "server";
		if(SceneManager.GetActiveScene().name=="GameRunner"){
 			playerName = "testrunner";
        }
        BattlePlayerSerializable player;
        if(PlayerController._instance!=null&&BattleManager._instance.battlePlayers.TryGetValue(PlayerController._instance.playerId, out player)){
        	playerName = player.playerName.ToLower();
        }

        HexCellDataList mapData = null;
        if(sendMapData){
            // The map cell list is built only when requested. Otherwise null is shipped.
            mapData=HexGrid._instance.ConvertCellDictionaryIntoDataList();
        }

        DebugActionSaver das = GetComponent<DebugActionSaver>();
		// A null action list is passed when no DebugActionSaver component is attached.
		GameLogShipper.Ship(masterSettings.gameSettings, playerName,mapData, das!=null?das.das:null, masterSettings.clientSettings.GetLogUploadUrl());
	}

	public void SaveServerMessagesButton(){
		EventLog el = new EventLog("serverMessages.log");
		StringBuilder sb = new StringBuilder();
		var peer = bm.networkClient!=null?bm.networkClient.peer:null;
		if(peer != null && peer.lastServerMessage!=null){
			// Turns 0 through the last message's turnCounter are walked inclusively, and turns
			// with no cached messages are skipped. Nothing is logged without a peer or a last
			// message.
			for(var i=0; i<=peer.lastServerMessage.turnCounter; i++){
				if(peer.cachedGameMessages.ContainsKey(i)){
					sb.AppendLine("turn " + i + " game messages");
					sb.AppendLine("[");
					foreach(var message in peer.cachedGameMessages[i]){
						sb.AppendLine(message.ToXML());
					}
					sb.AppendLine("]");
				}
			}
			el.Log(sb.ToString());	

		}
	}

	public void RollbackButton(){
		// int.Parse throws when the text is not an integer.
		bm.sim.Rollback(int.Parse(turnNumber.text), false);
	}

	public void SpeedButton(){
		double speed = 0;
		if(double.TryParse(speedNumber.text, out speed)==false){
			return;
		}

		// Speed is clamped to 0..10. For example, "25" becomes 10 and "-3" becomes 0.
		if(speed<0){
			speed=0;
		}

		if(speed>10){
			speed=10;
		}
		masterSettings.gameSettings.gameSpeed =(float)speed;
		
	}

	public void DrainButton(){
		double drain = 0;
		if(double.TryParse(drainNumber.text, out drain)==false){
			return;
		}
		// Drain has only a lower bound of 0.
		if(drain<0){
			drain=0;
		}
		// One value drives all three drain multipliers. When it changes, the current drain rate is
		// reset to 0 so the change applies from scratch.
		if(bm.ms.gameSettings.healthDrainPerSecondMultiplier != (float)drain){
			bm.sim.currentHealthDrainPerSecond=0;
		}
		bm.ms.gameSettings.healthDrainPerSecondMultiplier = (float)drain;
		bm.ms.gameSettings.initialHealthDrainHitMultiplier = (float)drain;
		bm.ms.gameSettings.healthDrainPerSecondIncreaseMultiplier = (float)drain;
	}

	public void SetFogToggleColor(){
		var colors = fogToggle.colors;
		// The colours are swapped between the two states, so the toggle reads white when on and
		// black when off.
		if(fogToggle.isOn){
			colors.normalColor = Color.white;
			colors.highlightedColor = Color.white;
			colors.pressedColor = Color.black;
		} else {
			colors.normalColor = Color.black;
			colors.highlightedColor = Color.black;
			colors.pressedColor = Color.white;
		}

		fogToggle.colors = colors;
	}

	public void FogToggleValueChanged(Toggle change){
		if(fogToggle.isOn){
			masterSettings.gameSettings.fogOfWar=false;
			PlayerController._instance.ShowEverything();
		} else {
			masterSettings.gameSettings.fogOfWar=true;
			PlayerController._instance.RefreshVisibleTiles();
		}
		SetFogToggleColor();
	}

	public void PreInit(){
		// Debug display
		masterSettings = GameObject.Find("Settings").GetComponent<MasterSettings>();
		MTL   = GameObject.Find("DebugMultiplayer/Canvas/DebugMultiplayerDisplay/MTL-Panel/MTL").GetComponent<Text>();
		phase = GameObject.Find("DebugMultiplayer/Canvas/DebugMultiplayerDisplay/Phase-Panel/Phase").GetComponent<Text>();
		turn = GameObject.Find("DebugMultiplayer/Canvas/DebugMultiplayerDisplay/Turn-Panel/Turn").GetComponent<Text>();
		serverMessage = GameObject.Find("DebugMultiplayer/Canvas/DebugMultiplayerDisplay/ServerMessage-Panel/ServerMessage").GetComponent<Text>();
		turnNumber = GameObject.Find("DebugMultiplayer/Canvas/DebugMultiplayerDisplay/TurnToResetTo").GetComponent<InputField>();
		miniEventCounter = GameObject.Find("DebugMultiplayer/Canvas/DebugMultiplayerDisplay/MiniEvent-Panel/MiniEvent").GetComponent<Text>();
        speedNumber = GameObject.Find("DebugMultiplayer/Canvas/DebugMultiplayerDisplay/gameSpeed").GetComponent<InputField>();
        drainNumber = GameObject.Find("DebugMultiplayer/Canvas/DebugMultiplayerDisplay/drain").GetComponent<InputField>();
        fogToggle = GameObject.Find("DebugMultiplayer/Canvas/DebugMultiplayerDisplay/fog").GetComponent<Toggle>();
        // The toggle starts from the game's fog setting, which Update then reads back from it every frame.
        fogToggle.isOn = !masterSettings.gameSettings.fogOfWar;
        // The listener ignores the bool it receives and reads fogToggle.isOn instead.
        fogToggle.onValueChanged.AddListener((bool _) => FogToggleValueChanged(fogToggle));
        SetFogToggleColor();
    }

    public void FreezeMTLButton(){
    	mtlFrozen=!mtlFrozen;
    }
    
}
