/*
 * Base behaviour for anything drawn on the hex board, tying a serialized entity to its display and
 * Translator. Awake decides between 3D and sprite display, Start places the object once on the
 * highest tile at its grid position, and Update runs the 3D stop-point check and turns projectiles
 * along their path. It also steps time manually, plays animations with a stop point in normalized
 * time, tints and fades 3D models, and forces positions while keeping the translator's destination
 * in step.
 */
using UnityEngine;

[RequireComponent(typeof(EntityDisplay))]
[RequireComponent(typeof(Translator))]
public class EntityManager : MonoBehaviour
{
	public bool is3D = false;

	/// <summary>
	/// Sometimes entities aren't fully "visible" but we still want to fade them.
	/// </summary>
	public bool visible;
	public bool lastFrameVisible;

    public DirectionUtility.sideHexagonDirections hexDirection;
	public EntitySerializable battleEntity;
	public EntityDisplay entityDisplay;
	public Translator translator;
	public HexCoordinates gridPosition;
    public AnimationType currentAnimation;
    public float animationTime = 0f;
    public bool initialized = false;
    public bool animationFrozen = false;
    public float animationEndTime;
    public float animationStartTime;

    /// <summary>
    /// Only 3D displays respond; sprite entities ignore the call.
    /// </summary>
    public void ChangeColor(Color color)
    {
        if (is3D)
        {
            EntityDisplay3D display = (EntityDisplay3D)entityDisplay;

            // switch to transparent
            if (color.a < 1.0f)
            {
                // Any alpha below 1 turns shadows off; full alpha turns them back on.
                display.skinnedMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            else {
                display.skinnedMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            }

            foreach (var material in display.skinnedMeshRenderer.materials)
            {
                material.color = color;

                // if alpha, enable transparent drawing mode
                if (color.a < 1.0f)
                {
                    // These values follow Unity's Standard-shader convention for a premultiplied
                    // transparent mode, with queue 3000 drawing after opaque geometry. The else
                    // branch restores the opaque values and queue 2000.
                    material.SetFloat("_Mode", 3.0f);
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    material.SetInt("_ZWrite", 0);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = 3000;
                }
                else // if not, revert
                {
                    material.SetFloat("_Mode", 0);
                    material.SetFloat("_SrcBlend", 1);
                    material.SetFloat("_DstBlend", 0);
                    material.SetFloat("_ZWrite", 1);
                    material.renderQueue = 2000;
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    
                }
            }
        }
    }

    /// <summary>
    /// World position of the stored gridPosition, which can differ from the transform while the
    /// translator is moving the object.
    /// </summary>
    public Vector3 vector3Position { get { return HexCoordinates.ToWorldPosition(this.gridPosition); } }

    public virtual void Start()
    {
        // The initialized flag makes placement run once; if it is set beforehand, snapping to the
        // grid is skipped.
        if (!initialized)
        {
            this.translator = GetComponent<Translator>();
            gridPosition = new HexCoordinates(battleEntity.gridX, battleEntity.gridZ);
            // The requested tile is replaced by the highest tile at that column before conversion
            // to world space.
            gridPosition = HexGrid._instance.GetHighestTile(gridPosition);
            Vector3 pos = HexCoordinates.ToWorldPosition(gridPosition);
            transform.position = new Vector3(pos.x, pos.y, pos.z);

            this.hexDirection = battleEntity.hexDirection;
            this.entityDisplay.hexDirection = battleEntity.hexDirection;

            initialized = true;
        }
    }

    public virtual void Awake()
    {
        this.entityDisplay = GetComponent<EntityDisplay>();
        // Any display that is not an EntityDisplaySprite counts as 3D.
        is3D = true;
        if (this.entityDisplay is EntityDisplaySprite)
        {
            is3D = false;
        }
    }

    public virtual void Update()
    {
        if (is3D)
        {
            Animation3D();
        }
        else
        {
            Animation2D();
        }

        // Projectiles face against the line they have traversed, falling back to their move
        // direction when that vector is zero. Lua objects do this only when they report being
        // projectiles.
        if (this.battleEntity is AbilityProjectileSerializable)
        {
            var lua = battleEntity as LuaObject;
            if ((lua == null) || lua.IsProjectile())
            {
                AbilityProjectileSerializable projectile = (AbilityProjectileSerializable)this.battleEntity;
                Vector3 vec = projectile.lineTraversed.ToVector3() * -1f;

                if (vec == Vector3.zero)
                {
                    vec = projectile.moveDirection.ToVector3() * -1f;
                }

                this.entityDisplay.faceVector(vec);
            }
        }
    }

    private void Animation2D()
    {
    }

    private void Animation3D()
    {
        EntityDisplay3D anim = (EntityDisplay3D)this.entityDisplay;
        if (anim.animator == null)
        {
            return;
        }
        // normalizedTime grows past 1 on looping states. With an end time of 1, the animator stops
        // after one full play; an end time of 0 means no stop.
        float currentAnimationTime = anim.animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        if (currentAnimationTime > animationEndTime && animationEndTime != 0)
        {
            anim.animator.speed = 0;
        }
    }

    /// <summary>
    /// Steps movement and animation by an explicit time. For example, 500 ms advances the animator
    /// 0.5 s, then the stop point is checked again.
    /// </summary>
    public void AdvanceView(float milliseconds)
    {
        if (this.translator != null)
        {
            this.translator.Tick(milliseconds);
        }
        EntityDisplay3D e3d = this.entityDisplay as EntityDisplay3D;
        if (is3D && e3d != null && e3d.animator != null)
        {
            e3d.animator.Update(milliseconds / 1000f);
            this.Animation3D();
        }
    }

    public void StartAnimation(string animationName, float animationStartTime = 0f, float animationEndTime = 1f, float speedFactor = 1f)
    {
        EntityDisplay3D e3d = this.entityDisplay as EntityDisplay3D;
        if (is3D && e3d != null && e3d.animator != null)
        {
            // Base speed uses the same formula as EntityDisplay3D.Init, applied to the
            // simulation's minimumMoveTimerMax, then scaled by speedFactor. A factor of 0 gives
            // speed 0.
            float speedFactorInternal = 405f / BattleManager._instance.sim.minimumMoveTimerMax * 1.75f;
            e3d.animatorSpeed = speedFactorInternal * speedFactor;
            e3d.animator.speed = e3d.animatorSpeed;
            e3d.animator.Play(animationName, 0, animationStartTime);
            this.animationEndTime = animationEndTime;
            this.animationStartTime = animationStartTime;
            // Updating by zero time applies the new state at once without advancing it.
            e3d.animator.Update(0.0f);
        }
    }

    /// <summary>
    /// Start and end are both animationEndTime and the speed factor is 0, so the pose is held at
    /// that normalized time. EntityDisplay3D.Update keeps a zero speed at zero.
    /// </summary>
    public void FreezeAnimation(string animationName, float animationEndTime)
    {
        StartAnimation(animationName, animationEndTime, animationEndTime, 0);
    }

    public void ForcePosition()
    {
        ForcePosition(new HexCoordinates(this.battleEntity.gridX, this.battleEntity.gridZ));
    }
    public void ForcePosition(HexCoordinates coord)
    {
        this.transform.localPosition = HexCoordinates.ToWorldPosition(HexGrid._instance.GetHighestTile(coord));
        // Keeps the translator's target equal to the snapped position.
        this.translator.destination = this.transform.localPosition;
    }

}
