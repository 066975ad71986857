using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Rows up the left edge, active unit first. When a new turn begins the
/// list slides the outgoing unit off and the next one up.
/// </summary>
public class TurnListView : MonoBehaviour
{
    private class Row
    {
        public TurnEntry entry;
        public RectTransform rect;
        public CanvasGroup group;
        public Color teamColor;
        public float size = 1f;
    }

    private const float ENTRY_HEIGHT = 46f;
    private const float LIST_SCALE = 1.5f;
    /// <summary>
    /// Row height after the list scale: 46 * 1.5 = 69 units per unscaled row.
    /// </summary>
    private const float ROW_HEIGHT = ENTRY_HEIGHT * LIST_SCALE;
    private const float SPACING = 3f;
    private const float TOP_GAP = 36f;
    private const float SELECTED_SIZE = 1.3f;
    /// <summary>
    /// Height reserved for the front row at full selected size, 1.3 * 69 = 89.7; the front row's
    /// bottom edge stays on this line whatever its current size.
    /// </summary>
    private const float TOP_PLACE = SELECTED_SIZE * ROW_HEIGHT;

    private const float RESIZE_PER_SECOND = 12f;

    /// How much faster the old order drains to make room for the next one.
    private const float CATCH_UP = 3f;

    /// <summary>
    /// One row per unit id, kept across order changes so a unit's row moves rather than being
    /// rebuilt.
    /// </summary>
    private readonly Dictionary<int, Row> rows = new Dictionary<int, Row>();
    /// <summary>
    /// fromOrder and toOrder are the same list object once a slide has finished; TakeNewOrder tests
    /// that reference to tell whether a slide is still running.
    /// </summary>
    private List<int> fromOrder = new List<int>();
    private List<int> toOrder = new List<int>();
    /// The turn event name is knowable at turn start, so the order may change
    /// ahead of the turn changing. These values are used to avoid glitching the UI
    private List<int> nextOrder;
    /// <summary>
    /// Simulation milliseconds since the current slide began; TurnOverProgress divides it by the
    /// turn length.
    /// </summary>
    private float listClock;
    /// <summary>
    /// Negative until the first frame, so the first AdvanceListClock adds nothing.
    /// </summary>
    private float lastSimClock = -1f;

    /// Top offset of each row in the outgoing and the incoming layout.
    private readonly Dictionary<int, float> fromTops = new Dictionary<int, float>();
    private readonly Dictionary<int, float> toTops = new Dictionary<int, float>();
    private readonly List<int> gone = new List<int>();
    private BattleManager bm;
    private RectTransform panel;
    private bool orderChanged;
    private bool turnEnded;

    public void Init(BattleManager battleManager)
    {
        bm = battleManager;
        panel = (RectTransform) transform;

        // All of the positioning is here, anchors and all, and layout groups
        // fight it.
        foreach (var layoutGroup in GetComponents<LayoutGroup>())
            layoutGroup.enabled = false;
        var fit = GetComponent<ContentSizeFitter>();
        if (fit != null)
            fit.enabled = false;

        // Forces the first LateUpdate to read the order and build the rows.
        orderChanged = true;
    }

    /// A turn boundary reports the outgoing order so the slide has a from.
    public void OrderChanged(bool turnEnded)
    {
        orderChanged = true;
        // Or-ed so a turn end is not lost when a plain order change arrives before the next
        // LateUpdate.
        this.turnEnded |= turnEnded;
    }

    private void LateUpdate()
    {
        if (bm == null || bm.battleData == null)
            return;
        AdvanceListClock();

        if (orderChanged)
            TakeNewOrder();

        Place();
    }

    private void TakeNewOrder()
    {
        // Flags are read and cleared before the rebuild, so a change reported during it is handled
        // next frame.
        var changedTurn = turnEnded;
        orderChanged = false;
        turnEnded = false;

        var order = new List<int>();
        foreach (var unitId in bm.battleData.unitTurnOrder)
        {
            // Ids with no unit object, or a destroyed one, are left out of the order.
            if (!bm.battleUnits.TryGetValue(unitId, out var go) || go == null)
                continue;
            var bum = go.GetComponent<BattleUnitManager>();
            // The dead leave the list unless the player has seen them.
            if (bum.battleUnit.health <= 0f
                && !GhostPresenter.SeenByPlayer(bm.battleData, bum.battleUnit))
                continue;
            order.Add(unitId);
            Bind(unitId, bum);
        }

        // Compared against the held order when there is one, so an unchanged held order is not
        // re-held or restarted.
        if (SameOrder(order, nextOrder ?? toOrder))
            return;

        // A turn can be short enough that its event names the next one long
        // before the last one has reached the list. The name is knowable at
        // turn start, so the new order is held at full clock instead of
        // cutting the slide in half, unless the slide is already finished.
        if (changedTurn && fromOrder != toOrder && TurnOverProgress() < 1f)
        {
            nextOrder = order;
            return;
        }
        nextOrder = null;
        // On a turn change the slide clock starts from the simulation's move timer, so the slide
        // lines up with the turn already under way.
        if (changedTurn)
            listClock = SimClock();
        // A turn change slides from the previous target order; any other change starts from the
        // new order itself, so rows fade or resize in place without sliding.
        TurnOver(changedTurn ? toOrder : order, order);
    }

    /// Start the slide up the panel from one order to another.
    private void TurnOver(List<int> from, List<int> to)
    {
        fromOrder = from;
        toOrder = to;

        // Only rows in neither order are destroyed at once; rows leaving the order stay until
        // their fade ends in Place.
        gone.Clear();
        foreach (var unitId in rows.Keys)
            if (!toOrder.Contains(unitId) && !fromOrder.Contains(unitId))
                gone.Add(unitId);
        Drop(gone);
    }

    private void Bind(int unitId, BattleUnitManager bum)
    {
        if (!rows.TryGetValue(unitId, out var row))
        {
            var go = Instantiate(bm.playerTurnEntryPrefab, panel);
            go.name = unitId.ToString();
            row = new Row
            {
                entry = go.GetComponent<TurnEntry>(),
                rect = (RectTransform) go.transform,
                group = go.AddComponent<CanvasGroup>()
            };
            // Anchored and pivoted at the panel's top-right corner, so Place's offsets count
            // downward from the top edge.
            row.rect.anchorMax = row.rect.pivot = Vector2.one;
            row.rect.anchorMin = Vector2.one;
            // Width is taken from the panel when the row is made; a later panel resize does not
            // reach existing rows.
            row.rect.sizeDelta = new Vector2(panel.rect.width, ENTRY_HEIGHT);
            // SmoothScale would fight the transform this view writes every
            // frame.
            go.GetComponent<SmoothScale>().enabled = false;
            rows.Add(unitId, row);
        }

        row.entry.bum = bum;
        row.teamColor = TeamsMeta.instance.teamMap[bum.battleTeam.teamType].color;
        row.entry.text.text = bum.battlePlayer.playerName;
    }

    private void Place()
    {
        var currentId = PlayerController._instance != null
            ? PlayerController._instance.currentUnitId
            : -1;
        // Frame-rate-independent lerp factor: at 60 fps, 1 - e^(-12/60) is about 0.18 of the
        // remaining gap per frame.
        var grow = 1f - Mathf.Exp(-RESIZE_PER_SECOND * Time.unscaledDeltaTime);

        foreach (var pair in rows)
        {
            var unitId = pair.Key;
            var row = pair.Value;

            // The size fades toward its target rather than jumping.
            row.size = Mathf.Lerp(row.size, unitId == currentId ? SELECTED_SIZE : 1f, grow);
            // Scale multiplies list scale and selection size, so the selected row draws at 1.5 *
            // 1.3 = 1.95.
            row.rect.localScale = new Vector3(row.size * LIST_SCALE, row.size * LIST_SCALE, 1f);

            var bum = row.entry.bum;
            row.entry.SetLook(row.teamColor,
                bum != null && bum.battleUnit.health <= 0f
                    && bm.ghosts.WasDeathShown(unitId)
                    && GhostPresenter.SeenByPlayer(bm.battleData, bum.battleUnit));
        }

        var progress = TurnOverProgress();

        // Both layouts use the current row sizes, so rows growing or shrinking also shift the rows
        // under them.
        var fromTotal = Layout(fromOrder, fromTops);
        var toTotal = Layout(toOrder, toTops);

        gone.Clear();
        foreach (var pair in rows)
        {
            var unitId = pair.Key;
            var row = pair.Value;
            var fromDown = fromTops.TryGetValue(unitId, out var fromTop);
            var toDown = toTops.TryGetValue(unitId, out var toTop);

            float offset;
            var alpha = 1f;
            if (fromDown && toDown && toOrder.IndexOf(unitId) > fromOrder.IndexOf(unitId))
            {
                // The active unit falls to the bottom: its old row leaves up
                // through the others and the new one comes down from below.
                var step = row.size * ROW_HEIGHT + SPACING;
                if (progress < 0.5f)
                {
                    // First half: the old row rises one row step and fades out; second half: it
                    // comes up from one step below its new place and fades in.
                    offset = fromTop - step * progress * 2;
                    alpha = 1f - progress * 2;
                }
                else
                {
                    offset = toTop + step * (2 - progress * 2);
                    alpha = progress * 2 - 1;
                }
            }
            else if (fromDown && toDown)
            {
                offset = Mathf.Lerp(fromTop, toTop, progress);
            }
            else if (toDown)
            {
                offset = toTop;
                alpha = progress;
            }
            else if (!fromDown && nextOrder != null && nextOrder.Contains(unitId))
            {
                // Already placed before the previous turn reached its end.
                offset = 0f;
                alpha = 0f;
            }
            else
            {
                offset = fromTop;
                alpha = 1f - progress;

                // Out of the order so it need not stay in the layout, unless the held next order
                // brings it back.
                if (progress >= 1f && (nextOrder == null || !nextOrder.Contains(unitId)))
                    gone.Add(unitId);
            }

            row.rect.anchoredPosition = new Vector2(0f, -offset);
            row.group.alpha = alpha;
        }

        // Panel height follows the slide between the two stack heights.
        panel.sizeDelta = new Vector2(panel.sizeDelta.x, Mathf.Lerp(fromTotal, toTotal, progress));

        if (progress >= 1f)
        {
            Drop(gone);
            fromOrder = toOrder;
            if (nextOrder != null)
            {
                // An order held since its own event: now really begin that
                // turn.
                var after = nextOrder;
                nextOrder = null;
                // The held slide starts from zero, not from the simulation clock.
                listClock = 0f;
                TurnOver(toOrder, after);
            }
        }
    }

    /// Stack rows under the panel's top edge. Returns how tall the stack is.
    private float Layout(List<int> order, Dictionary<int, float> tops)
    {
        tops.Clear();
        var next = 0f;
        for (var rank = 0; rank < order.Count; rank++)
        {
            // Indexing rows here assumes every id in the order has a row; TurnOver only drops rows
            // that are in neither order.
            var height = rows[order[rank]].size * ROW_HEIGHT;
            // The front row hangs from TOP_PLACE, so its bottom stays fixed as it grows; the
            // second row sits TOP_GAP under it and the rest SPACING apart.
            tops[order[rank]] = rank == 0 ? TOP_PLACE - height : next + (rank == 1 ? TOP_GAP : SPACING);
            next = tops[order[rank]] + height;
        }
        return next;
    }

    /// Simulation ms on the simulation's move timer, including the part of
    /// the current fixed step already elapsed.
    private float SimClock()
    {
        // Time since the last fixed step, at most one fixed step, in ms, so the clock moves
        // smoothly between steps.
        var frame = Mathf.Clamp(Time.time - Time.fixedTime, 0f, Time.fixedDeltaTime) * 1000;
        return bm.sim == null ? 0f : bm.sim.moveTimer + frame;
    }

    /// Advance by how long the simulation clock just moved, so the slide's
    /// length is bound to whole turn intervals rather than to wall time.
    private void AdvanceListClock()
    {
        var now = SimClock();
        // If the move timer went backwards, it is taken as having restarted from zero, and its new
        // value counts as the time elapsed.
        var delta = lastSimClock < 0f ? 0f : now >= lastSimClock ? now - lastSimClock : now;
        lastSimClock = now;

        // While paused, lastSimClock still tracks the timer, so resuming does not jump the slide.
        if (bm.battleData.levelPhase == BattleSerializable.LevelPhaseType.Pause)
            return;
        // A held order speeds up the slide that is still running.
        listClock += delta * (nextOrder != null ? CATCH_UP : 1f);
    }

    private float TurnOverProgress()
    {
        var sim = bm.sim;
        // With no simulation or no turn length, every slide counts as finished.
        if (sim == null || sim.minimumMoveTimerMax <= 0f)
            return 1f;
        // Eased 0..1; the slide lasts one minimum move time, or a third of it while an order is
        // held.
        return Mathf.SmoothStep(0f, 1f, listClock / sim.minimumMoveTimerMax);
    }

    private void Drop(List<int> unitIds)
    {
        foreach (var unitId in unitIds)
        {
            Destroy(rows[unitId].entry.gameObject);
            // Each id must have a row; removing a missing id would throw on the rows lookup first.
            rows.Remove(unitId);
        }
    }

    private static bool SameOrder(List<int> a, List<int> b)
    {
        if (a.Count != b.Count)
            return false;
        for (var i = 0; i < a.Count; i++)
            if (a[i] != b[i])
                return false;
        return true;
    }
}
