/*
 * Gives a battle unit the visuals of its job and gender on top of the base entity setup. Awake
 * sets default animation fields, and Start places the entity through the base class and looks up
 * the job's meta. It then either hands the sprite display that gender's default sprites or swaps
 * the child named Model for that gender's prefab. The initialized flag keeps this setup to a
 * single run.
 */
using UnityEngine;
using System;

[Serializable]
[SerializeAll]
public class UnitAnimationManager : EntityManager
{
    /// <summary>
    /// The getter casts, so reading it throws if battleEntity holds any other entity type.
    /// </summary>
    public BattleUnitSerializable battleUnit { get { return (BattleUnitSerializable)battleEntity; } set { battleEntity = value; } }
    public SpritesHolder spritesHolder;
    public UnitMeta unitMeta;

    public override void Awake()
    {
        base.Awake();
        this.currentAnimation = AnimationType.WALK;
        // A 0 to 1 window covers the whole clip, so Animation3D stops the animator only after
        // normalizedTime passes 1.
        this.animationEndTime = 1;
        this.animationStartTime = 0;
    }

    /// <summary>
    /// Sets up the base entity, then gives it the job's visuals. Genders other than male or female
    /// get no sprites and no model.
    /// </summary>
    public override void Start()
    {
        if (!initialized)
        {
            base.Start();

            MasterSettings ms = GameObject.Find("Settings").GetComponent<MasterSettings>();
            // Throws if the job has no entry in jobMap.
            unitMeta = ms.gameSettings.jobsMeta.jobMap[this.battleUnit.job];
            if (!is3D)
            {
                EntityDisplaySprite ess = (EntityDisplaySprite)this.entityDisplay;
                switch (this.battleUnit.gender)
                {
                    case GenderUtility.GenderEnum.MALE:
                        this.spritesHolder = MetaVisuals.MaleSprites(unitMeta);
                        ess.sprites = this.spritesHolder.defaultSprites;
                        break;

                    case GenderUtility.GenderEnum.FEMALE:
                        this.spritesHolder = MetaVisuals.FemaleSprites(unitMeta);
                        ess.sprites = this.spritesHolder.defaultSprites;
                        break;
                }
            }
            else
            {
                // switch the model to the prefab
                DestroyImmediate(transform.Find("Model").gameObject);
                switch (this.battleUnit.gender)
                {
                    case GenderUtility.GenderEnum.MALE:
                        GameObject maleModel = Instantiate(MetaVisuals.MaleModel(unitMeta), this.gameObject.transform);
                        maleModel.name = "Model";
                        // Init runs after the old model was destroyed immediately, so its
                        // GetComponentInChildren lookups pick up the new prefab's Animator and
                        // renderer.
                        entityDisplay.Init();
                        break;

                    case GenderUtility.GenderEnum.FEMALE:
                        GameObject femaleModel = Instantiate(MetaVisuals.FemaleModel(unitMeta), this.gameObject.transform);
                        femaleModel.name = "Model";
                        entityDisplay.Init();
                        break;
                }
            }

            initialized = true;
        }
    }
}
