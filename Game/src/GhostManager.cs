using UnityEngine;

/// <summary>
/// A unit's silhouette on the Ghost3D prefab: a plan of where a unit will stand (Plan) or a dead
/// unit still acting as a ghost (Dead). It stands on <see cref="EntityManager.gridPosition"/>,
/// lifted by <see cref="hover"/> and bobbing by <see cref="bob"/>, faces <see cref="EntityManager.hexDirection"/>,
/// glides there when <see cref="glide"/> is set, and grows back to its own size when made small.
/// </summary>
public class GhostManager : UnitAnimationManager
{
    public enum Look { Plan, Dead }

    public Look look;
    public Color color = Color.white;
    /// <summary>How strongly a plan is drawn, 0 to 1.</summary>
    public float planStrength = 1f;
    public bool glide;
    public float hover;
    public float bob;

    /// <summary>Share of the remaining way covered per second when gliding or growing.</summary>
    private const float easing = 6f;

    private static int ghostsMade;
    private bool lookApplied;
    private Vector3 fullScale = Vector3.one;
    private float phase;

    public override void Awake()
    {
        base.Awake();
        fullScale = transform.localScale;
        // Ghosts bob out of step with each other.
        phase = (ghostsMade++ * 0.618034f) % 1f;
    }

    /// <summary>Sets the unit up once and applies the look; calling it again does nothing.</summary>
    public override void Start()
    {
        base.Start();
        if (lookApplied)
        {
            return;
        }
        lookApplied = true;
        if (look == Look.Plan)
        {
            UnitLooks.Plan(this, color, planStrength);
        }
        else
        {
            UnitLooks.Ghost(this, color, phase);
        }
    }

    public override void Update()
    {
        base.Update();

        if (gridPosition != null)
        {
            Vector3 target = HexCoordinates.ToWorldPosition(gridPosition);
            float rise = hover + bob * Mathf.Sin((Time.realtimeSinceStartup + phase * 2f) * Mathf.PI);
            target.y += rise;
            transform.position = glide
                ? Vector3.Lerp(transform.position, target, Mathf.Clamp01(easing * Time.deltaTime))
                : target;
        }

        if (entityDisplay != null)
        {
            entityDisplay.hexDirection = hexDirection;
            entityDisplay.faceHexDirection();
        }

        if (transform.localScale != fullScale)
        {
            transform.localScale = Vector3.Lerp(transform.localScale, fullScale, Mathf.Clamp01(easing * Time.deltaTime));
            if (Vector3.Distance(transform.localScale, fullScale) < 0.01f)
            {
                transform.localScale = fullScale;
            }
        }
    }
}
