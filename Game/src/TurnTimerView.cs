using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar across the top of the screen: how long until the player is up.
/// </summary>
public class TurnTimerView : MonoBehaviour
{
    private const float WIDTH = 440f;
    private const float BAR_HEIGHT = 16f;
    private const float FROM_TOP = 18f;

    private BattleManager bm;
    private GameObject root;
    private RectTransform fill;
    private Image fillImage;

    private float shownProgress;
    private float heldProgress;
    private bool showing;

    public void Init(BattleManager battleManager)
    {
        bm = battleManager;

        // The bar is built in code under this object and hidden until there is a turn to count to.
        root = new GameObject("TurnTimer", typeof(RectTransform));
        var rect = (RectTransform) root.transform;
        rect.SetParent(transform, false);
        rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1f);
        rect.anchoredPosition = new Vector2(0f, -FROM_TOP);
        rect.sizeDelta = new Vector2(WIDTH, BAR_HEIGHT);

        var bar = Box("Bar", rect, new Color(0f, 0f, 0f, 0.55f));
        bar.anchorMin = new Vector2(0f, 0f);
        bar.anchorMax = new Vector2(1f, 0f);
        bar.pivot = new Vector2(0.5f, 0f);
        bar.sizeDelta = new Vector2(0f, BAR_HEIGHT);
        fill = Box("Fill", bar, Color.white);
        fill.anchorMin = Vector2.zero;
        fill.anchorMax = new Vector2(0f, 1f);
        // The fill sits 2 units inside the bar on every side; its right edge follows anchorMax.x
        // as progress.
        fill.offsetMin = new Vector2(2f, 2f);
        fill.offsetMax = new Vector2(-2f, -2f);
        fillImage = fill.GetComponent<Image>();

        root.SetActive(false);
    }

    private static RectTransform Box(string name, RectTransform parent, Color color)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform) go.transform;
        rect.SetParent(parent, false);
        var image = go.AddComponent<Image>();
        image.color = color;
        image.raycastTarget = false;
        return rect;
    }

    /// How many simulation milliseconds until this unit's turn comes, or
    /// null when there is no turn to wait for.
    /// progress is how far through a full round of living units the wait is.
    public static float? MillisecondsToTurn(BattleSimulation sim, int unitId, out float progress,
        out bool waiting, out bool paused)
    {
        progress = 0f;
        waiting = false;
        paused = false;
        var data = sim?.battleData;
        // Null when the data is missing, the phase has no turn to count, or the unit is not in the
        // order.
        if (data?.unitTurnOrder == null || data.battleUnits == null)
            return null;
        var phase = data.levelPhase;
        if (phase != BattleSerializable.LevelPhaseType.MoveSelect && phase != BattleSerializable.LevelPhaseType.Move
            && phase != BattleSerializable.LevelPhaseType.Pause
            && phase != BattleSerializable.LevelPhaseType.PostDeath && phase != BattleSerializable.LevelPhaseType.FieldOrder)
            return null;

        var rank = data.unitTurnOrder.IndexOf(unitId);
        if (rank < 0)
            return null;

        // The turn length is at least 1 ms, so span is never zero in the progress division.
        var turn = Mathf.Max(1f, sim.minimumMoveTimerMax);
        var living = 0;
        foreach (var otherId in data.unitTurnOrder)
            if (data.battleUnits.TryGetValue(otherId, out var other) && other.health > 0f)
                living++;
        // A full round is one turn per living unit, at least one.
        var span = Mathf.Max(1, living) * turn;

        // The front row is already hers.
        if (rank == 0 && data.levelPhase != BattleSerializable.LevelPhaseType.FieldOrder
            && data.levelPhase != BattleSerializable.LevelPhaseType.PostDeath)
        {
            progress = 1f;
            waiting = data.levelPhase == BattleSerializable.LevelPhaseType.Pause;
            return 0f;
        }
        // Paused while the battle is paused on a living unit's move.
        paused = rank != 0 && data.levelPhase == BattleSerializable.LevelPhaseType.Pause
                 && data.battleUnits.TryGetValue(data.unitTurnOrder[0], out var mover)
                 && mover.health > 0f;

        // The current turn counts as one of her minimum turns.
        var ahead = rank == 0 ? data.unitTurnOrder.Count : rank;
        var intervals = 0;
        for (var i = 1; i < ahead; i++)
            if (data.battleUnits.TryGetValue(data.unitTurnOrder[i], out var other) && other.health > 0f)
                intervals++;

        // What is left of the current turn, at this frame between fixed steps.
        var frame = Application.isPlaying ? Mathf.Clamp(Time.time - Time.fixedTime, 0f, Time.fixedDeltaTime) * 1000 : 0f;
        var wait = Mathf.Max(0f, sim.minimumMoveTimer - frame);

        var milliseconds = wait + intervals * turn;
        // Example: 2 intervals of 1000 ms plus 400 ms left, with 4 living units, gives 1 -
        // 2400/4000 = 0.4.
        progress = Mathf.Clamp01(1f - milliseconds / span);
        return milliseconds;
    }

    private void LateUpdate()
    {
        if (root == null)
            return;

        var pc = PlayerController._instance;
        var progress = 0f;
        var waiting = false;
        var paused = false;
        float? milliseconds = null;
        if (bm != null && pc != null && pc.bum != null)
            milliseconds = MillisecondsToTurn(bm.sim, pc.currentUnitId, out progress, out waiting, out paused);

        root.SetActive(milliseconds.HasValue);
        if (!milliseconds.HasValue)
        {
            showing = false;
            return;
        }

        // While paused the bar holds still until play resumes.
        if (!paused || !showing)
            heldProgress = progress;
        // A drop of more than 0.3, as when a new round starts, snaps instead of draining
        // backwards.
        if (!showing || heldProgress < shownProgress - 0.3f)
            shownProgress = heldProgress;
        else
            shownProgress = Mathf.Lerp(shownProgress, heldProgress, 1f - Mathf.Exp(-10f * Time.unscaledDeltaTime));
        showing = true;
        fill.anchorMax = new Vector2(shownProgress, 1f);

        var teamColor = UnitLooks.Readable(TeamsMeta.instance.teamMap[pc.myTeam].color);

        if (paused)
        {
            // Frozen: color tells it apart from a bar that is moving.
            fillImage.color = Color.Lerp(teamColor, new Color(0.45f, 0.47f, 0.5f), 0.6f);
            return;
        }

        // It pulses while it is ringing and solid while it counts down.
        var flash = waiting || milliseconds < 1000f ? 0.35f + 0.25f * Mathf.Sin(Time.unscaledTime * 10f) : 0f;
        fillImage.color = Color.Lerp(teamColor, Color.white, flash);
    }
}
