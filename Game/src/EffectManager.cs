/*
 * Shows one effect's icon as a badge and eases its size through SmoothScale's target. Awake fixes
 * the base scale from settings, then Start loads the icon for the effect type.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(SmoothScale))]
public class EffectManager : TooltipButton
{
  /// <summary>
  /// Badge for one effect on a unit; it grows by half on hover.
  /// </summary>
  public EffectsManager parent;
  public SmoothScale smoothScale;
  public SmoothPosition smoothPosition;
  public Vector3 originalScale;
  public SpriteRenderer tooltipSpriteRenderer;

  protected override void Awake()
  {
    base.Awake();
    smoothScale = GetComponent<SmoothScale>();
    smoothPosition = GetComponent<SmoothPosition>();
    var scale = MasterSettings.instance.internalSettings.visibleEffectScale;
    originalScale = new Vector3(scale, scale, 1);
    // Setting the transform and the target together makes the badge appear at full size instead of
    // growing in.
    transform.localScale = originalScale;
    smoothScale.newScale = originalScale;
    tooltipSpriteRenderer = GetComponent<SpriteRenderer>();
  }

  protected override void Start()
  {
    base.Start();
    // effectInstance is assigned by EffectsManager right after Instantiate, before Start runs.
    tooltipSpriteRenderer.sprite = MetaVisuals.EffectIcon(EffectsMeta.instance.effectMap[effectInstance.effectType]);
  }

  protected override void OnMouseOver()
  {
    // EffectsManager's ground lift assumes this same 1.5 factor.
    smoothScale.newScale = originalScale * 1.5f;
    Hover();
  }

  protected override void OnMouseExit()
  {
    smoothScale.newScale = originalScale;
    Unhover();
  }
}
