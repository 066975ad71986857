/*
 * A Unity UI button bound to one of three sources (an ability, a passive or an effect), chosen by
 * tooltipType. Hover events reach BattleManager's shared tooltip panel through Hover and Unhover,
 * and RefreshMe picks the icon sprite for the same source. Awake caches the Image that Highlight,
 * Unhighlight and RefreshMe change, so those calls need Awake to have run first. Update rewrites
 * interactable and the cooldown text on every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Icon button that shows the shared tooltip panel on hover and greys out while an ability is
/// cooling down.
/// </summary>
public class TooltipButton : Button, IPointerEnterHandler, IPointerExitHandler {

    public TooltipMeta tooltipMeta;

    public AbilityInstance abilityInstance;
    public PassiveInstance passiveInstance;
    public Effect effectInstance;
    public Text numberDisplay;
    public Tooltip.typeOfTooltip tooltipType;

    /// <summary>
    /// The Image on this same GameObject. It is both the icon sprite and the tint target.
    /// </summary>
    protected Image tooltipIcon;


    protected override void Awake() {
        base.Awake();

        tooltipIcon = GetComponent<Image>();
    }

    // Use this for initialization
    protected override void Start() {

        // The Cooldown child is optional; without it numberDisplay stays whatever was assigned.
        if (transform.Find("Cooldown") != null)
            numberDisplay = transform.Find("Cooldown").gameObject.GetComponent<Text>();
    }

    /// <summary>
    /// Image.color multiplies the sprite, so yellow tints the icon and white in Unhighlight
    /// restores it unchanged.
    /// </summary>
    public void Highlight() {
        tooltipIcon.color = Color.yellow;
    }

    public void Unhighlight() {
        tooltipIcon.color = Color.white;
    }

    /// <summary>
    /// If the matching field is null, or tooltipType is none of the three cases, nothing is shown.
    /// Effects are keyed by effectType and pass generated text; abilities and passives pass an
    /// empty string.
    /// </summary>
    protected virtual void Hover() {
        switch (tooltipType) {
            case (Tooltip.typeOfTooltip.ABILITY):
                if (abilityInstance != null)
                    BattleManager._instance.ShowTooltipPanel(abilityInstance.id, "");
                break;
            case (Tooltip.typeOfTooltip.PASSIVE):
                if (passiveInstance != null)
                    BattleManager._instance.ShowTooltipPanel(passiveInstance.id, "");
                break;
            case (Tooltip.typeOfTooltip.EFFECT):
                if (effectInstance != null) {
                    BattleManager._instance.ShowTooltipPanel(effectInstance.effectType, effectInstance.GenerateBlueTooltipText());
                }
                break;
        }
    }

    protected virtual void Unhover() {
        BattleManager._instance.HideTooltipPanel();
    }

    /// <summary>
    /// Unity sends OnMouseOver on every frame the mouse stays over the object, so when it fires
    /// Hover is called again on each of those frames.
    /// </summary>
    protected virtual void OnMouseOver() {
        Hover();
    }

    protected virtual void OnMouseExit() {
        Unhover();
    }

    public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData) {
        Hover();
    }
    public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData) {
        Unhover();
    }

    /// <summary>
    /// Resets each frame to interactable with blank text, then turns both back on only while the
    /// ability has cooldown remaining.
    /// </summary>
    public void Update() {

        // Because this resets first, the button becomes usable on the first frame that
        // remainingCooldown reaches 0. Any interactable value set elsewhere is overwritten every
        // frame.
        interactable = true;

        if (numberDisplay != null) {
            numberDisplay.text = "";
        }

        if (tooltipType == Tooltip.typeOfTooltip.ABILITY) {
            if (abilityInstance != null) {
                if (abilityInstance.remainingCooldown > 0) {
                    interactable = false;
                    // Ultimates are disabled, but their remaining count is not shown.
                    if (numberDisplay != null) {
                        numberDisplay.text = (abilityInstance is UltimateInstance) ? "" : abilityInstance.remainingCooldown + "";
                    }
                }

            }
        }

    }

    /// <summary>
    /// Call this after assigning a source so the icon matches it. Passives and effects look up
    /// their meta by id or effectType; abilities use their own am field.
    /// </summary>
    public void RefreshMe() {
        switch (tooltipType) {
            case (Tooltip.typeOfTooltip.ABILITY):
                if (abilityInstance != null)
                {
                    tooltipIcon.sprite = MetaVisuals.TooltipIcon(abilityInstance.am);
                }
                break;
            case (Tooltip.typeOfTooltip.PASSIVE):
                if (passiveInstance != null)
                    tooltipIcon.sprite = MetaVisuals.TooltipIcon(PassivesMeta.instance.passiveMap[passiveInstance.id]);
                break;
            case (Tooltip.typeOfTooltip.EFFECT):
                if (effectInstance != null) {
                    tooltipIcon.sprite = MetaVisuals.TooltipIcon(EffectsMeta.instance.effectMap[effectInstance.effectType]);
                }
                break;
        }
    }
}
