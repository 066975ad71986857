/*
 * Drives the board view of one battle unit each frame. Update snaps the unit's height to the
 * highest tile under it unless a jump is in progress, turns its display to the current facing, and
 * shows or hides it from the local player's visible tiles. A channelled ability's Lua script may
 * then override that facing. Other methods redraw premove and attack previews, substituting the
 * channelled ability's action when a channel is being released. Helpers also freeze animation
 * poses and force placement.
 */
using UnityEngine;
using System;
using MoonSharp.Interpreter;

public class BattleUnitManager : UnitAnimationManager
{
    public EffectsManager effectsManager;

    public BattlePlayerSerializable battlePlayer;
    public BattleTeamSerializable battleTeam;

	/// <summary>
	/// Built fresh from the entity's serialized grid coordinates on every read, so it follows the
	/// battle data rather than the transform.
	/// </summary>
	public HexCoordinates gridPosition { get { return new HexCoordinates(this.battleEntity.gridX, this.battleEntity.gridZ); } }

	/// <summary>
	/// Finds the current animation of the unit, and freezes on the last frame.
	/// </summary>
	public void FreezeLastAnimation()
	{
		FreezeAnimationPose (battleUnit.lastAnimation);
	}

	/// <summary>
	/// The *_END types get END appended to their enum name, so STUNNED_END plays the state
	/// STUNNED_ENDEND; every other type uses its plain name. Freezing at 1.0 holds the last
	/// normalized frame.
	/// </summary>
	public void FreezeAnimationPose(AnimationType lastAnimation)
	{
		string lastAnimationString = lastAnimation.ToString ();
		if (lastAnimation == AnimationType.CHANNELING_END ||
			lastAnimation == AnimationType.HOVERING_END ||
			lastAnimation == AnimationType.KNEELING_END ||
			lastAnimation == AnimationType.MOVING_END ||
			lastAnimation == AnimationType.POSING_END ||
			lastAnimation == AnimationType.SLEEPING_END ||
			lastAnimation == AnimationType.STANDING_END ||
			lastAnimation == AnimationType.STUNNED_END
		) {
			lastAnimationString += "END";
		}

		FreezeAnimation (lastAnimationString, 1.0f);
	}

    public override void Start()
    {
        base.Start();
        if (this.is3D)
        {
            EntityDisplay3D ed = (EntityDisplay3D)this.entityDisplay;
            foreach (var material in ed.skinnedMeshRenderer.materials)
            {
                material.color = new Color(1, 1, 1, 1); // force redraw materials
            }
        }
    }

    public override void Update()
	{
        base.Update();

        // The tile under the drawn position, which can lag the serialized grid position while the
        // translator is still moving the unit.
        HexCoordinates myTileCoord = HexCoordinates.FromPosition(this.transform.localPosition);
        HexCoordinates travellingDestinationCoord = new HexCoordinates(this.battleEntity.gridX, this.battleEntity.gridZ);

        HexCoordinates maxPosition = HexGrid._instance.GetHighestTile(myTileCoord);
        // With no tile under the unit, this frame's height, facing, visibility and channel-facing
        // work is all skipped.
        if (maxPosition == null)
        {
            return;
        }
        Vector3 maxPositionVector = HexCoordinates.ToWorldPosition(maxPosition);

        Vector3 travellingDestinationVector = HexCoordinates.ToWorldPosition(travellingDestinationCoord);

        float x = this.transform.localPosition.x;
        float z = this.transform.localPosition.z;

        // Height is snapped only when not jumping, so a jump height held by the translator is not
        // flattened.
        if (this.translator.jumpHeight <= 0)
        {
            this.transform.localPosition = new Vector3(x, HexGrid._instance.GroundY(this.transform.localPosition, maxPositionVector.y), z);
        }

        // update forward
        EntityDisplay ed = this.entityDisplay;
        ed.hexDirection = this.hexDirection;
        ed.faceHexDirection();

        // set visibility based on tile
        if (PlayerController._instance != null)
        {
            // When a player controller exists, visibility is rebuilt from scratch each frame;
            // without one, visible keeps its previous value.
            visible = false;
            if (PlayerController._instance.visibleTiles.Contains(myTileCoord))
            {
                visible = true;
            }
        }

        // Show and hide are sent only when visibility changes from the last frame. Units on the
        // local player's team are never hidden, even when they stand outside the visible tiles.
        if (this.lastFrameVisible != visible)
        {
            // change visibility?
            if (visible)
            {
                BattleManager._instance.ShowUnit(battleEntity.entityId);
            }
            else if (BattleManager._instance.battleData.GetTeamFromUnit(this.battleEntity as BattleUnitSerializable) != PlayerController._instance.myTeam)
            {
                BattleManager._instance.HideUnit(battleEntity.entityId);
            }
        }

        this.lastFrameVisible = visible;

        // vector override
        Tuple<BattleUnitSerializable.UnitAction, AbilityInstance> tuple = battleUnit.currentlyChanneledAbility();
        ILuaScripted ils = tuple == null ? null : (tuple.Item2 as ILuaScripted);
        if (ils != null && ils.Script != null && ils.Script.Has("channelFacing"))
        {
            DynValue chanFacing;
            using (var _c = ils.Script.Lua.Contain())
            {
                chanFacing = ils.Script.Call("channelFacing", UserData.Create(new AbilityLua(null, tuple.Item2)));
            }
            MoveDirection chann = LuaApi.Unwrap<MoveDirection>(chanFacing);

            if (chann != null)
            {
                this.entityDisplay.faceVector(chann.ToVector3() * -1f);
            }
        }
    }

    /// <summary>
    /// Both wipe methods call setAbilitiesParent first, then clear one kind of preview on all five
    /// slots: the four numbered abilities and the ultimate.
    /// </summary>
    public void WipeAttackPreviews()
    {
        this.battleUnit.setAbilitiesParent();
        AbilityViewExtensions.WipeAttackPreview(this.battleUnit.abilityOne);
        AbilityViewExtensions.WipeAttackPreview(this.battleUnit.abilityTwo);
        AbilityViewExtensions.WipeAttackPreview(this.battleUnit.abilityThree);
        AbilityViewExtensions.WipeAttackPreview(this.battleUnit.abilityFour);
        AbilityViewExtensions.WipeAttackPreview(this.battleUnit.ultimate);
    }

    public void WipePremovePreviews()
    {
        this.battleUnit.setAbilitiesParent();
        AbilityViewExtensions.WipePremovePreview(this.battleUnit.abilityOne);
        AbilityViewExtensions.WipePremovePreview(this.battleUnit.abilityTwo);
        AbilityViewExtensions.WipePremovePreview(this.battleUnit.abilityThree);
        AbilityViewExtensions.WipePremovePreview(this.battleUnit.abilityFour);
        AbilityViewExtensions.WipePremovePreview(this.battleUnit.ultimate);
    }

    /// <summary>
    /// Returns the channelled ability's action only when the queued premove is END_CHANNEL and a
    /// channel exists; otherwise NONE. For example, ending a channel reports the channelled action
    /// rather than END_CHANNEL.
    /// </summary>
    public BattleUnitSerializable.UnitAction ReleasingChannelAbility()
    {
        if (this.battleUnit.premove != null &&
                        this.battleUnit.premove.action == BattleUnitSerializable.UnitAction.END_CHANNEL)
        {
            Tuple<BattleUnitSerializable.UnitAction, AbilityInstance> tuple = battleUnit.currentlyChanneledAbility();
            if (tuple != null)
            {
                return tuple.Item1;
            }
        }

        return BattleUnitSerializable.UnitAction.NONE;
    }

	/// <summary>
	/// Clears old premove previews, then draws one new preview. Units outside the turn order draw
	/// nothing, and ghosts hand off to the ghost stepper. A living unit with a premove previews the
	/// ability for its action. A dead unit, or one with no premove, re-previews any ongoing channel
	/// using the premove stored with that channel.
	/// </summary>
	public void ShowPremove(HexGrid grid, BattleManager bm)
	{
        WipePremovePreviews();
		if (!bm.battleData.unitTurnOrder.Contains (this.battleUnit.unitId)) {
			return;
		}
        if (bm.battleData.IsGhost(this.battleUnit))
        {
            bm.ghosts.ShowStep(bm, this.battleUnit);
            return;
        }

        // we're starting or stopping a channel, so the "true" action to consider is different from premove
        BattleUnitSerializable.UnitAction trueAction = this.ReleasingChannelAbility();

		// A living unit whose premove maps to no ability gets no preview, and the channel branch
		// below is not tried.
		if (this.battleUnit.health > 0 && this.battleUnit.premove != null) {
            BattleUnitSerializable.UnitAction action = this.battleUnit.premove.action;
            if (trueAction != BattleUnitSerializable.UnitAction.NONE)
            {
                action = trueAction;
            }
			AbilityInstance ai = this.battleUnit.GetAbilityForAction (action);
			if (ai != null) {

				ai.RefreshAttackOrPremovePreview (this.battleUnit.premove, true, bm.battleData);
				return;
			}
		}
		else {

            var current = battleUnit.currentlyChanneledAbility();
            if (current != null)
            {
                var ab = current.Item2;
				ab.RefreshAttackOrPremovePreview(ab.channel.Item2, true, bm.battleData);
			}
		}
	}

	/// <summary>
	/// Sets only the logical facing and the transform position. Unlike ForcePosition, it leaves the
	/// translator's destination as it was; the display turns on the next Update.
	/// </summary>
	public void ForceMoveAndFace(HexCoordinates moveTile, DirectionUtility.sideHexagonDirections direction)
	{
		this.hexDirection = direction;
		this.transform.localPosition = HexCoordinates.ToWorldPosition(HexGrid._instance.GetHighestTile(moveTile));
	}
}
