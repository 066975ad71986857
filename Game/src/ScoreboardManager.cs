/*
 * Drives the battle scoreboard UI from BattleManager's battle data. Every frame,
 * LightRefreshScoreboard updates only the time text of the unit at the front of the turn order.
 * RefreshScoreboard destroys every row and makes one per scoreboard entry, named by entity id,
 * then fills it in three passes. The second pass's damage totals also rebuild each defender's
 * damageTakenHistory from the attackers' damageHistory, so damage taken can only be shown in a
 * third pass. Start must run first, because it loads the row prefab and finds the row container.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ScoreboardManager : OverridableUIThing {

    /// <summary>
    /// Reassigned from the battle data at the start of every refresh, so any value set in the
    /// Inspector is replaced.
    /// </summary>
    public Scoreboard scoreboard;

    private GameObject scoreEntryPrefab;

    private Transform scoreEntries;

    public override void Start() {
        showMe = false; //so I can still update the scoreboard turn-to-turn

        base.Start();

        // The path is relative to a Resources folder; the as-cast yields null if the loaded asset
        // is not a GameObject.
        scoreEntryPrefab = Resources.Load("Prefab/score entry") as GameObject;
        // Rows are instantiated under this child, and lookups by entity id search only its direct
        // children by name.
        scoreEntries = transform.Find("score view/Viewport/scoreEntries");
    }

    public override void Update () {
        base.Update ();
        // Runs every frame, so only the cheap time update happens here; full rebuilds happen only
        // when RefreshScoreboard is called.
        LightRefreshScoreboard();
    }

    /// <summary>
    /// Updates only the Time text of the unit whose turn it is (first in unitTurnOrder) and leaves
    /// all other rows alone. It does nothing when the turn order is empty, when that unit has no
    /// scoreboard key or has a null entry, or when RefreshScoreboard has not yet made its row.
    /// </summary>
    public void LightRefreshScoreboard() {

        BattleSerializable battleData = BattleManager._instance.battleData;
        scoreboard = battleData.scoreboard;

        if (battleData.unitTurnOrder.Count > 0) {
            int entityId = battleData.unitTurnOrder[0];
            BattleUnitSerializable bus = battleData.battleUnits[entityId];

            if (scoreboard.unitData.ContainsKey(bus.entityId)) {
                ScoreEntry scoreEntry = scoreboard.unitData[bus.entityId];
                if (scoreEntry == null) return; //if not already added before sync-ing scoreboards

                // Rows are named by entity id in RefreshScoreboard, so id 7 finds the child named
                // "7".
                Transform unitScoreEntry = scoreEntries.Find(bus.entityId+"");

                if (unitScoreEntry != null) {
                    GameObject time = unitScoreEntry.Find("Time").gameObject;
                    Text timeTxt = time.GetComponent<Text>();

                    // F1 formats with one decimal place, so 12.345 shows as 12.3.
                    timeTxt.text = scoreEntry.timeDamageTaken.ToString("F1");
                }

            }
        }
    }

    /// <summary>
    /// Rebuilds every row from scratch; it returns without touching the UI when BattleManager holds
    /// no battle units.
    /// </summary>
    public void RefreshScoreboard() {

        BattleSerializable battleData = BattleManager._instance.battleData;

        if (BattleManager._instance.battleUnits.Count < 1) return;

        scoreboard = battleData.scoreboard;

        //  lazy refactor which destroys and recreates everything far too often, but is far easier than doing anything smarter
        Dictionary<int, GameObject> unitScores = new Dictionary<int, GameObject>();

        //destroy anything that has to do with the ScoreboardEntry
        foreach (Transform child in scoreEntries) {
            // Unity defers Destroy until after the current update loop, so the old rows stay
            // children, alongside the new ones, for the rest of this frame.
            Destroy(child.gameObject);

        }

        // First pass: make one row per scoreboard entry, keyed by entity id, and clear each
        // damageTakenHistory. The second pass then rebuilds those histories from the attackers'
        // records, so repeated refreshes do not count the same hits twice.
        foreach (KeyValuePair<int, ScoreEntry> entryPair in scoreboard.unitData) {

            GameObject scoreEntryObj = Instantiate(scoreEntryPrefab, scoreEntries);
            scoreEntryObj.name = entryPair.Key + "";


            unitScores.Add(entryPair.Key, scoreEntryObj);

            entryPair.Value.damageTakenHistory.Clear();
        }

        // Second pass: fill in appearance, name, kills and damage dealt. UpdateDamage here also
        // adds this unit's hits into each defender's damageTakenHistory.
        foreach (KeyValuePair<int, ScoreEntry> entryPair in scoreboard.unitData) {

            BattleUnitSerializable bus = battleData.battleUnits[entryPair.Key];

            GameObject scoreEntryObj = unitScores[entryPair.Key];

            Image image = scoreEntryObj.GetComponent<Image>();

            TeamUtility.TeamType teamType = battleData.GetTeamFromUnit(battleData.battleUnits[entryPair.Key]);

            Color color = TeamsMeta.instance.teamMap[teamType].color;
            // Team colour at half alpha, so pure red (1,0,0,1) becomes (1,0,0,0.5).
            color = new Color(color.r, color.g, color.b, .5f);
            image.color = color;

            UnitMeta unitMeta = JobsMeta.instance.jobMap[bus.job];


            GameObject name = scoreEntryObj.transform.Find("Name").gameObject;
            GameObject kills = scoreEntryObj.transform.Find("Kills").gameObject;
            GameObject damage = scoreEntryObj.transform.Find("Damage").gameObject;
            GameObject time = scoreEntryObj.transform.Find("Time").gameObject;
            GameObject sprite = scoreEntryObj.transform.Find("Sprite").gameObject;
            GameObject friendlyFire = scoreEntryObj.transform.Find("FriendlyFire").gameObject;

            Image spriteImg = sprite.GetComponent<Image>();


            // Index 5 of the default sprite set is the row icon; any gender other than MALE or
            // FEMALE keeps the prefab's sprite.
            switch (bus.gender) {
                case GenderUtility.GenderEnum.MALE:
                    spriteImg.sprite = MetaVisuals.MaleSprites(unitMeta).defaultSprites[5];
                    break;
                case GenderUtility.GenderEnum.FEMALE:
                    spriteImg.sprite = MetaVisuals.FemaleSprites(unitMeta).defaultSprites[5];
                    break;
                default:
                    break;
            }

            Text nameTxt = name.GetComponent<Text>();
            nameTxt.text = bus.GetBattleUnitManager().battlePlayer.playerName;

            ScoreEntry entry = entryPair.Value;

            UpdateDamage(scoreEntryObj, entryPair);

            UpdateKills(scoreEntryObj, entryPair);

            Text timeTxt = time.GetComponent<Text>();
            timeTxt.text = entry.timeDamageTaken.ToString("F1");

            // The hover handlers get the same entry pair this row was built from, so they read the
            // same history.
            damage.GetComponentInChildren<HoverScoreDamage>().scoreEntryPair = entryPair;
            friendlyFire.GetComponentInChildren<HoverScoreDamage>().scoreEntryPair = entryPair;
        }

        // Third pass: only now is every damageTakenHistory complete. A unit's hits are added while
        // the attacker's row is processed, which may come after the defender's own row.
        foreach (KeyValuePair<int, ScoreEntry> entryPair in scoreboard.unitData) {

            BattleUnitSerializable bus = battleData.battleUnits[entryPair.Key];
            GameObject scoreEntryObj = unitScores[entryPair.Key];

            ScoreEntry entry = entryPair.Value;
            UpdateDamageTaken(scoreEntryObj, entryPair);

            GameObject damageTaken = scoreEntryObj.transform.Find("DamageTaken").gameObject;
            damageTaken.GetComponentInChildren<HoverScoreDamage>().scoreEntryPair = entryPair;

        }

    }

    /// <summary>
    /// Sums damage over the rebuilt damageTakenHistory; an empty history shows 0.0, and records of
    /// 3.5 and 4 show 7.5.
    /// </summary>
    private void UpdateDamageTaken(GameObject scoreEntryObj, KeyValuePair<int, ScoreEntry> scoreEntryPair) {
        GameObject damageTaken = scoreEntryObj.transform.Find("DamageTaken").gameObject;

        ScoreEntry entry = scoreEntryPair.Value;

        float damage = 0;
        foreach (KeyValuePair<DamageBreakdownKey, DamageBreakdownValue> entryPair in entry.damageTakenHistory) {
            damage += entryPair.Value.damage;
        }

        damageTaken.GetComponent<Text>().text = damage.ToString("F1");
    }

    /// <summary>
    /// Splits the unit's kills list by team. A victim on a different team counts as a kill; a
    /// victim on the killer's own team, including the killer itself, counts as a friendly kill. For
    /// example, kills [4, 9, 4] with 9 a teammate show 2 kills and 1 friendly kill.
    /// </summary>
    private void UpdateKills(GameObject scoreEntryObj, KeyValuePair<int, ScoreEntry> scoreEntryPair) {

        BattleSerializable battleData = BattleManager._instance.battleData;
        scoreboard = battleData.scoreboard;

        BattleUnitSerializable bus = BattleManager._instance.battleData.battleUnits[scoreEntryPair.Key];

        ScoreEntry entry = scoreEntryPair.Value;

        GameObject kills = scoreEntryObj.transform.Find("Kills").gameObject;
        GameObject friendlyKills = scoreEntryObj.transform.Find("FriendlyKills").gameObject;

        int friendlyKillsCount = 0;
        int killsCount = 0;

        foreach (int entityId in entry.kills) {
            if (battleData.GetTeamFromUnit(bus) != battleData.GetTeamFromUnit(battleData.battleUnits[entityId])) {
                killsCount += 1;
            } else {
                friendlyKillsCount += 1;
            }

        }

        kills.GetComponent<Text>().text = killsCount +"";
        friendlyKills.GetComponent<Text>().text = friendlyKillsCount +"";
    }

    /// <summary>
    /// Sorts every record in this unit's damageHistory by the record's attacker and defender:
    /// different teams count as damage, the same unit as self damage, and different units on the
    /// same team as friendly fire.
    /// </summary>
    private void UpdateDamage(GameObject scoreEntryObj, KeyValuePair<int, ScoreEntry> scoreEntryPair) {
        BattleSerializable battleData = BattleManager._instance.battleData;
        scoreboard = battleData.scoreboard;

        BattleUnitSerializable bus = BattleManager._instance.battleData.battleUnits[scoreEntryPair.Key];

        ScoreEntry entry = scoreEntryPair.Value;

        GameObject damage = scoreEntryObj.transform.Find("Damage").gameObject;
        GameObject friendlyFire = scoreEntryObj.transform.Find("FriendlyFire").gameObject;
        GameObject selfDamage = scoreEntryObj.transform.Find("SelfDamage").gameObject;


        float selfDamgeAmount = 0;
        float friendlyFireAmount = 0;
        float damageAmount = 0;
        foreach (KeyValuePair<DamageBreakdownKey, DamageBreakdownValue> entryPair in entry.damageHistory) {

            DamageBreakdownKey damageBreakdownKey = entryPair.Key;
            DamageBreakdownValue damageBreakdownValue = entryPair.Value;

            if (battleData.GetTeamFromUnit(battleData.battleUnits[damageBreakdownKey.attackerId]) != battleData.GetTeamFromUnit(battleData.battleUnits[damageBreakdownKey.defenderId])) {
                damageAmount += damageBreakdownValue.damage;
            } else {
                //  if they are the same unit. this is destruction
                if (damageBreakdownKey.attackerId == damageBreakdownKey.defenderId) {
                    selfDamgeAmount += damageBreakdownValue.damage;
                } else { //  if different units on the same team
                    friendlyFireAmount += damageBreakdownValue.damage;
                }
            }

            // Self damage is not copied into damage taken. Any other hit, friendly or hostile, is
            // added to the defender's damageTakenHistory under the same key, with a new record
            // made the first time the key appears.
            if (damageBreakdownKey.attackerId != damageBreakdownKey.defenderId) {
                // Indexing unitData by defenderId needs every defender to have a scoreboard entry.
                SerializableDictionary<DamageBreakdownKey, DamageBreakdownValue> defenderDamageTakenHistory = scoreboard.unitData[damageBreakdownKey.defenderId].damageTakenHistory;
                if (!defenderDamageTakenHistory.ContainsKey(damageBreakdownKey)) {
                    defenderDamageTakenHistory.Add(damageBreakdownKey, new DamageBreakdownValue());
                }

                // Adding rather than assigning means several attackers' records with the same key
                // add up into one record.
                defenderDamageTakenHistory[damageBreakdownKey].damage += damageBreakdownValue.damage;
                    
                GameObject defenderScoreEntry = scoreEntries.Find(damageBreakdownKey.defenderId+"").gameObject;
            }


        }

        // All three totals use one decimal place.
        damage.GetComponent<Text>().text = damageAmount.ToString("F1");

        friendlyFire.GetComponent<Text>().text = friendlyFireAmount.ToString("F1");

        selfDamage.GetComponent<Text>().text = selfDamgeAmount.ToString("F1");

    }

}
