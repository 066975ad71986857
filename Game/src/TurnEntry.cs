/*
 * Turn-order row for one battle unit. Awake finds scene objects by name, along with the row's own
 * image and text. Start sets the unit's default sprite from its job and gender. SetLook tints the
 * row by team and gives ghost units a muted look plus an icon badge that is made on first need.
 * bum must be assigned before Start runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TurnEntry : UIThing, IPointerEnterHandler, IPointerExitHandler {
    public Image playerSprite;
    public Image background;
    public Text text;
    public Text premoveText;

    public BattleUnitManager bum;
    BattleManager bm;
    HexGrid grid;
    private PlayerController pc;

    /// <summary>
    /// Nullable, so the first SetLook call never matches the cached values and always applies the
    /// colours.
    /// </summary>
    private Color? lookColor;
    private bool lookGhost;
    private Image ghostIcon;


    public void Awake() {
        grid = GameObject.Find("Hex Grid").GetComponent<HexGrid>();
        bm = GameObject.Find("LevelManager").GetComponent<BattleManager>();
        playerSprite = transform.Find("Image").GetComponent<Image>();
        background = GetComponent<Image>();
        // Takes the first Text found on this object or its children; premoveText is not set here.
        text = GetComponentInChildren<Text>();

        GameObject pcObj = GameObject.Find("PlayerController");
        // The PlayerController is optional, and pc stays null when no object of that name exists.
        if (pcObj != null) {
            pc = pcObj.GetComponent<PlayerController>();
        }
    }

    public override void Start() {
        base.Start();

        UnitMeta unitMeta = JobsMeta.instance.jobMap[bum.battleUnit.job];

        // Index 0 of the default sprites is used; other genders keep the prefab sprite.
        switch (bum.battleUnit.gender) {
            case (GenderUtility.GenderEnum.MALE):
                playerSprite.sprite = MetaVisuals.MaleSprites(unitMeta).defaultSprites[0];
                break;
            case (GenderUtility.GenderEnum.FEMALE):
                playerSprite.sprite = MetaVisuals.FemaleSprites(unitMeta).defaultSprites[0];
                break;
        }
    }

    //  Team colour for the row itself, plus, for a ghost unit, a ghost look
    //  on top: muted team body at low alpha and a ghost icon badge. Other rows
    //  keep the plain team colour. Cheap and idempotent, so it can be called
    //  every frame.
    public void SetLook(Color teamColor, bool ghost) {
        // Returns when the same colour and ghost flag were applied last time, so a repeated call
        // costs only this comparison.
        if (lookColor == teamColor && lookGhost == ghost) return;
        lookColor = teamColor;
        lookGhost = ghost;

        // Ghost rows blend 65% toward a fixed grey-blue, so pure red (1,0,0) becomes about
        // (0.58,0.25,0.27).
        Color body = ghost
            ? Color.Lerp(teamColor, new Color(0.35f, 0.38f, 0.42f), 0.65f)
            : teamColor;
        background.color = new Color(body.r, body.g, body.b, ghost ? 0.45f : 0.5f);
        playerSprite.color = ghost ? new Color(0.75f, 0.92f, 1f, 0.5f) : Color.white;

        // The badge is built once, on the first ghost call, and anchored to the row's bottom-right
        // corner, 3 units in; non-ghost calls never create it.
        if (ghost && ghostIcon == null) {
            GameObject badge = new GameObject("GhostIcon", typeof(RectTransform));
            RectTransform rt = (RectTransform)badge.transform;
            rt.SetParent(transform, false);
            rt.pivot = new Vector2(1f, 0f);
            rt.anchorMin = rt.anchorMax = new Vector2(1f, 0f);
            rt.sizeDelta = new Vector2(24f, 24f);
            rt.anchoredPosition = new Vector2(-3f, 3f);
            ghostIcon = badge.AddComponent<Image>();
            ghostIcon.sprite = UnitLooks.GhostIcon();
            ghostIcon.preserveAspect = true;
            // With raycastTarget off, the badge does not take pointer events aimed at the row.
            ghostIcon.raycastTarget = false;
            ghostIcon.color = new Color(0.85f, 0.97f, 1f, 1f);
            Outline outline = badge.AddComponent<Outline>();
            outline.effectColor = new Color(0f, 0.08f, 0.15f, 0.85f);
            outline.effectDistance = new Vector2(1.5f, -1.5f);
        }
        // Later calls only show or hide the existing badge, so turning ghost off and on again
        // reuses it.
        if (ghostIcon != null) {
            ghostIcon.gameObject.SetActive(ghost);
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
    }

    public void OnPointerExit(PointerEventData eventData) {
    }
}
