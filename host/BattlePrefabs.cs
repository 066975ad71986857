// The prefabs that the battle code loads by path (Resources "Prefab/..."), built as templates with exactly the
// objects, children, components and inspector references that the code looks up. Art is a blank placeholder.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class BattlePrefabs
{
    public static void Register()
    {
        // Each key is a Resources path and each value a template object built here; a template is
        // registered once and never instantiated by this method.
        Resources.Register("Prefab/BattleComponents/PlayerController", Root("PlayerController", typeof(PlayerController)));
        Resources.Register("Prefab/BattleComponents/CursorManager", CursorManager());
        Resources.Register("Prefab/BattleComponents/PlayerUI", PlayerUI());
        Resources.Register("Prefab/BattleComponents/ClientHelper", Root("ClientHelper", typeof(SaltGameClientHelper)));
        Resources.Register("Prefab/BattleComponents/DebugMultiplayer", DebugMultiplayer());
        Resources.Register("Prefab/BattleComponents/Initializer", Root("Initializer", typeof(BattleComponentInitializer)));

        // Through Entity, BattleUnit3D gets EntityDisplay3D, Translator and BattleUnitManager on
        // its root, a Model child with a MeshRenderer and a TeamIndicator child with a
        // SpriteRenderer and an IndicatorManager.
        Resources.Register("Prefab/BattleUnit3D", Entity("BattleUnit3D", typeof(BattleUnitManager), "Model", "TeamIndicator"));
        // The Particle child matches neither known name in Entity, so it gets a ParticleSystem.
        Resources.Register("Prefab/AbilityObject", Entity("AbilityObject", typeof(AbilityObjectManager), "Model", "Particle", "TeamIndicator"));
        Resources.Register("Prefab/Ghost3D", Entity("Ghost3D", typeof(GhostManager), "Model"));
        Resources.Register("Prefab/EffectsManager", Root("EffectsManager", typeof(EffectsManager)));
        Resources.Register("Prefab/EffectManager", EffectBadge());
        Resources.Register("Prefab/PlayerTurnEntry", TurnEntry());
        Resources.Register("Prefab/AboveUnitCanvas", AboveUnit());
        Resources.Register("Prefab/CombatNumberCanvas", CombatNumberCanvas());
        Resources.Register("Prefab/score entry", ScoreEntry());
        Resources.Register("Prefab/LineObject", Root("LineObject", typeof(MeshFilter), typeof(MeshRenderer)));
        Resources.Register("Prefab/DebugObj", Root("DebugObj", typeof(MeshFilter), typeof(MeshRenderer)));
        Resources.Register("Prefab/Hex Cell New", Root("Hex Cell New", typeof(HexCell)));
        Resources.Register("Prefab/Hex Cell Ghost", Root("Hex Cell Ghost", typeof(HexCell)));
        Resources.Register("Prefab/Hex Cell Label", Root("Hex Cell Label", typeof(Text)));
        Resources.Register("Prefab/Particles/Fog", Root("Fog", typeof(ParticleSystem)));
        Resources.Register("Prefab/Particles/Meteor", Root("Meteor", typeof(ParticleSystem), typeof(MeteorHelper))); // a meteor object's particle (warp_stone.lua)
        // The look of a unit whose job names none: an animator over a skinned mesh, and 8 rows of one frame.
        Resources.Register(MetaVisuals.DEFAULT_MODEL, UnitModel());
        // The fallback sprite sheet is built at registration time, so its eight sprites are loaded
        // then, not when a unit first needs them.
        Resources.Register(MetaVisuals.DEFAULT_SPRITES, UnitSprites());
    }

    // A prefab's root, inactive while it is built so that no Awake runs before Instantiate.
    public static GameObject Root(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }

    // A child under parent, given its components once it is in place (inactive with an inactive parent).
    public static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        // With worldPositionStays false the child sits at its parent's origin. With a null parent
        // it stays a root object, and since it was not deactivated it is active.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }

    public static Text Label(GameObject parent, string name, string text = "")
    {
        // The Text is returned so that callers can store it in a component's field, as AboveUnit
        // does with healthText.
        Text label = Child(parent, name, typeof(Text)).GetComponent<Text>();
        label.text = text;
        return label;
    }

    // A unit, ghost or map object: its manager, a 3D display and a translator, with placeholder children.
    static GameObject Entity(string name, Type manager, params string[] children)
    {
        var root = Root(name, typeof(EntityDisplay3D), typeof(Translator), manager);
        foreach (string child in children)
        {
            // Child names are compared exactly; any name other than TeamIndicator or Model gets a
            // ParticleSystem.
            if (child == "TeamIndicator") Child(root, child, typeof(SpriteRenderer), typeof(IndicatorManager));
            else if (child == "Model") Child(root, child, typeof(MeshRenderer));
            else Child(root, child, typeof(ParticleSystem));
        }
        return root;
    }

    static GameObject UnitModel()
    {
        // This root is itself named Model and is a separate template from the Model child that
        // Entity adds, which has only a MeshRenderer.
        var model = Root("Model", typeof(Animator));
        Child(model, "Body", typeof(SkinnedMeshRenderer));
        return model;
    }

    static GameObject UnitSprites()
    {
        var sheet = Root("Unit Sprites", typeof(SpritesHolder));
        var sprites = new Sprite[8];
        // The paths run from "Sprites/Unit 0" to "Sprites/Unit 7", one per row, and whatever
        // Resources.Load returns for each is stored as it is.
        for (int i = 0; i < sprites.Length; i++) sprites[i] = Resources.Load<Sprite>("Sprites/Unit " + i);
        sheet.GetComponent<SpritesHolder>().defaultSprites = sprites;
        return sheet;
    }

    static GameObject CursorManager()
    {
        var go = Root("CursorManager", typeof(BattleCursorManager));
        go.GetComponent<BattleCursorManager>().cursorHeight = 0.05f;
        // Unity's serializer gives the prefab a tile (0, 0) there: the cursor has one before the mouse meets the map.
        go.GetComponent<BattleCursorManager>().hexCoordinatePosition = new HexCoordinates();
        return go;
    }

    // The player's HUD, instantiated under UIManager/UICanvas as "PlayerUI".
    static GameObject PlayerUI()
    {
        // HealthJuice is placed under HealthBar, not beside it.
        var ui = Root("PlayerUI", typeof(RectTransform));
        var bar = Child(ui, "HealthBar", typeof(Image));
        Child(bar, "HealthJuice", typeof(Image));
        Child(ui, "UnitImage", typeof(Image));
        var tooltips = Child(ui, "Tooltips", typeof(RectTransform));
        string[] slots = { "abilityOne", "abilityTwo", "abilityThree", "abilityFour", "passive", "passive2" };
        for (int i = 0; i < slots.Length; i++)
        {
            // Each slot is offset 60 units further right by its index, so abilityOne sits at x 0
            // and passive2 at x 300.
            var button = Child(tooltips, slots[i], typeof(Image), typeof(TooltipButton));
            ((RectTransform)button.transform).anchoredPosition = new Vector2(60 * i, 0);
            // Slots 0 to 3 are abilities and slots 4 and 5, passive and passive2, are passives;
            // reordering the slot names changes which tooltip type each button gets.
            button.GetComponent<TooltipButton>().tooltipType = i < 4 ? Tooltip.typeOfTooltip.ABILITY : Tooltip.typeOfTooltip.PASSIVE;
            // Every slot button gets its own empty Cooldown label, including the two passive
            // slots.
            Label(button, "Cooldown");
        }
        return ui;
    }

    static GameObject DebugMultiplayer()
    {
        var root = Root("DebugMultiplayer", typeof(DebugMultiplayerController), typeof(DebugActionSaver));
        // The display sits two levels down, under a Canvas child, so lookups must go through root,
        // then Canvas, then DebugMultiplayerDisplay.
        var display = Child(Child(root, "Canvas", typeof(Canvas)), "DebugMultiplayerDisplay", typeof(RectTransform));
        foreach (string panel in new[] { "MTL", "Phase", "Turn", "ServerMessage", "MiniEvent" })
            Label(Child(display, panel + "-Panel", typeof(RectTransform)), panel);
        foreach (string field in new[] { "TurnToResetTo", "gameSpeed", "drain" })
            Child(display, field, typeof(InputField));
        Child(display, "fog", typeof(Image), typeof(Toggle));
        var debug = root.GetComponent<DebugMultiplayerController>();
        // The handlers are methods of this template's own DebugMultiplayerController, fetched just
        // above from the still-inactive root.
        SceneUI.Button(display.transform, "Rollback", "Roll back to turn", debug.RollbackButton);
        SceneUI.Button(display.transform, "FreezeMTL", "Freeze timer", debug.FreezeMTLButton);
        SceneUI.Button(display.transform, "SaveServerMessages", "Save server messages", debug.SaveServerMessagesButton);
        return root;
    }

    static GameObject EffectBadge()
    {
        var badge = Root("EffectManager", typeof(SpriteRenderer), typeof(SmoothPosition), typeof(EffectManager));
        badge.GetComponent<EffectManager>().tooltipType = Tooltip.typeOfTooltip.EFFECT;
        badge.GetComponent<SmoothPosition>().smooth = 0.2f;
        badge.GetComponent<SmoothScale>().smooth = 0.2f;
        return badge;
    }

    static GameObject TurnEntry()
    {
        // The entry's root Image is separate from its Image child, and its Text label starts
        // empty.
        var entry = Root("PlayerTurnEntry", typeof(Image), typeof(TurnEntry));
        Child(entry, "Image", typeof(Image));
        Label(entry, "Text");
        return entry;
    }

    // The panel over a unit: its health.
    static GameObject AboveUnit()
    {
        var canvas = Root("AboveUnitCanvas", typeof(RectTransform), typeof(Canvas));
        var panel = Child(canvas, "Panel", typeof(Image), typeof(AboveBattleUnit));
        // The field is set in code here because no inspector wires it for a template built at run
        // time.
        panel.GetComponent<AboveBattleUnit>().healthText = Label(panel, "Health");
        return canvas;
    }

    static GameObject CombatNumberCanvas()
    {
        var canvas = Root("CombatNumberCanvas", typeof(RectTransform), typeof(Canvas));
        var number = Child(canvas, "Number", typeof(Text), typeof(CombatNumber));
        // damageText points at the Text on the same Number object that holds the CombatNumber.
        number.GetComponent<CombatNumber>().damageText = number.GetComponent<Text>();
        return canvas;
    }

    static GameObject ScoreEntry()
    {
        var row = Root("score entry", typeof(Image));
        // The eight cells are created in this order, so their sibling order is the column order.
        foreach (string cell in new[] { "Name", "Kills", "FriendlyKills", "Damage", "FriendlyFire", "SelfDamage", "DamageTaken", "Time" })
        {
            Text text = Label(row, cell);
            // Only the Damage, FriendlyFire and DamageTaken cells get a HoverScoreDamage.
            if (cell == "Damage" || cell == "FriendlyFire" || cell == "DamageTaken") text.gameObject.AddComponent<HoverScoreDamage>();
        }
        // The Sprite child is added after all eight cells, so it is the row's last child.
        Child(row, "Sprite", typeof(Image));
        return row;
    }
}
