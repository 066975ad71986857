/*
 * Debug UI handlers for a battle. Save and load write and read battle data at a path under
 * gameEventLoaderDir taken from the input field. A key press cycles the local player id and
 * rebuilds the player controller's state for the new player.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DebugController : MonoBehaviour {
	
	public MasterSettings masterSettings;
	public InputField savedBattlePath;
	
	// Use this for initialization
	public void Start() {
		masterSettings = GameObject.Find("Settings").GetComponent<MasterSettings>();
		savedBattlePath = GameObject.Find("DebugController/Canvas/SavedFilePath").GetComponent<InputField>();
	}
	
	// Update is called once per frame
	public void Update() {
		HandleInput();
	}
	public void ResetSceneButton(){
		SceneMaster.GoToDemo();
	}

	public void SaveBattleButton () {
		BattleManager._instance.battleData.Save(Path.Combine(masterSettings.internalSettings.gameEventLoaderDir, savedBattlePath.text));
	}

	public static void LoadBattle (string path) {
		 BattleSerializable _levelInfo = BattleManager._instance.battleData.Load(path);
		// The simulation is given the object returned by CreateCopy, not the one returned by Load.
		_levelInfo=(BattleSerializable)_levelInfo.CreateCopy();
		// If the current unit is not in the loaded turn order, the first unit in that order is
		// selected. This is skipped when the turn order is empty.
		if (PlayerController._instance != null && _levelInfo.unitTurnOrder.Count > 0 && !_levelInfo.unitTurnOrder.Contains(PlayerController._instance.currentUnitId)) {
			PlayerController._instance.currentUnitId = _levelInfo.unitTurnOrder [0];
		}

		BattleManager._instance.sim.LoadState(_levelInfo);
	}
	public void LoadBattleButton(){
		// Save and Load take the path in the game event loader folder (or a full path).
		LoadBattle(Path.Combine(masterSettings.internalSettings.gameEventLoaderDir, savedBattlePath.text));
	}

	private void HandleInput(){
		if(Input.GetKeyUp(masterSettings.userSettings.keyMappings.debugSwitchPlayer)){
			// Previews, premoves and cast tiles are wiped before the id changes. After that, the
			// first unit is selected, then the UI, Init and visible tiles are refreshed, in that
			// order.
			PlayerController._instance.bum.WipeAttackPreviews();
			PlayerController.WipeAllPremoves();
			PlayerController.WipeCastTiles();
			SwitchPlayer();
			PlayerController._instance.SwitchToFirstUnitInTurnQueue();
			PlayerController._instance.RefreshUI();
			PlayerController._instance.Init();
			PlayerController._instance.RefreshVisibleTiles();
		}
	}
	


	public void SwitchPlayer(){
		// Ids step up by one and wrap to 0 when the next id is not a key in battlePlayers. For
		// example, with players 0 and 1, the id goes 0 → 1, then 2 is missing, so it returns to 0.
		PlayerController._instance.playerId += 1;
		if(BattleManager._instance.battlePlayers.ContainsKey(PlayerController._instance.playerId)==false){
			PlayerController._instance.playerId=0;
		}
	}
	
	public void ChangeMinimumMoveTimer() {
	}
}
