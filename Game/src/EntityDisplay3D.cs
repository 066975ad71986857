/*
 * Shows an entity as an animated skinned mesh. Init finds the child Animator and
 * SkinnedMeshRenderer and sets a playback speed derived from the minimum turn length. Update
 * reapplies that speed unless the animator has been stopped.
 */
using UnityEngine;
using System;

[Serializable]
[SerializeAll]
public class EntityDisplay3D : EntityDisplay
{
    public SkinnedMeshRenderer skinnedMeshRenderer;
    public Animator animator;
    public float animatorSpeed;

    private MasterSettings ms;

    public override void Awake()
    {
        base.Awake();
    }

    public override void Init()
    {
        ms = MasterSettings.instance;
        this.animator = this.gameObject.GetComponentInChildren<Animator>();
        this.skinnedMeshRenderer = this.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();

        // Speed is inversely proportional to the minimum turn length, so shorter turns play
        // animations faster.
        animatorSpeed = 405f / ms.deriveMinimumTurnLength() * 1.75f;

        if (this.animator != null)
        {
            this.animator.speed = animatorSpeed;
            this.animator.Update(1000f);
        }
    }

    public override void Update()
    {
        base.Update();
        this.animator = this.gameObject.GetComponentInChildren<Animator>();
        if (this.animator != null)
        {
            // A speed of 0 marks a stopped or frozen animation (EntityManager sets it), so it is
            // left at zero rather than restarted.
            if (this.animator.speed != 0)
            {
                this.animator.speed = animatorSpeed;
            }
        }
    }

    // Use this for initialization
    public override void Start()
    {
        base.Start();
        
    }

	public override void faceHexDirection()
	{
		// Yaw is the enum's integer value plus a fixed 100-degree offset; pitch and roll are kept.
		transform.eulerAngles = new Vector3 (transform.eulerAngles.x, (int)hexDirection + 100, transform.eulerAngles.z);
	}

    public override void faceVector(Vector3 face)
    {
        // LookAt aims at the point one face vector away. The resulting yaw is then truncated to
        // whole degrees and offset by 280.
        this.transform.LookAt(this.transform.localPosition + face);
        this.transform.eulerAngles = new Vector3(this.transform.eulerAngles.x, (int)this.transform.eulerAngles.y + 280, this.transform.eulerAngles.z);
    }

    public override void setRendererEnabled(bool enabled)
    {
        // Looks the renderer up again on every call and does nothing when none exists.
        this.skinnedMeshRenderer = this.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
        if (this.skinnedMeshRenderer != null)
        {
            this.skinnedMeshRenderer.enabled = enabled;
        }
    }
}
