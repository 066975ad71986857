/*
 * Runs the in-scene object for an ability entity. On Start it looks up the ability's metadata by
 * its type. In 3D mode it also replaces the placeholder Model and Particle children with prefabs
 * chosen by AbilityObjectPresenter. Each Update keeps the object's height matched to the ground
 * under it, asks the player controller whether the object is seen, and tells BattleManager to show
 * or hide it only when that answer changes. MeteorHelper, on a child object, lowers its own
 * transform by one equal step per Animate call, with the step size derived from the entity's
 * timer.
 */
using UnityEngine;

public class AbilityObjectManager : EntityManager
{
  /// <summary>
  /// Reads the base battleEntity as an AbilityObjectSerializable; the getter's cast throws if an
  /// entity of another type was assigned.
  /// </summary>
  new public AbilityObjectSerializable battleObject
  {
    get { return (AbilityObjectSerializable)battleEntity; }
    set { battleEntity = value; }
  }
  public AbilityMeta am;
  public ParticleSystem updateParticleSystem;

  public override void Start()
  {
    // Skips all setup when initialized is already true.
    if (initialized)
      return;
    base.Start();
    var ms = GameObject.Find("Settings").GetComponent<MasterSettings>();
    am = ms.gameSettings.abilitiesMeta.abilityMap[battleObject.abilityType];
    if(is3D)
    {
      // Both children must exist, because Find returns null otherwise. DestroyImmediate removes
      // the placeholders at once, so later lookups by the same names and entityDisplay.Init see
      // only the new objects.
      DestroyImmediate(transform.Find("Model").gameObject);
      DestroyImmediate(transform.Find("Particle").gameObject);
      var model_prefab = AbilityObjectPresenter.ModelPrefab(battleObject, am);
      var particle_prefab = AbilityObjectPresenter.ParticlePrefab(battleObject, am);
      // Either prefab may be null, and that part is then left out. The new children reuse the
      // names "Model" and "Particle".
      if (model_prefab != null)
        Instantiate(model_prefab, transform).name = "Model";
      if(particle_prefab != null)
      {
        var spawned_particles = Instantiate(particle_prefab, transform);
        spawned_particles.name = "Particle";
        // Stays null when there is no particle prefab.
        updateParticleSystem = spawned_particles.GetComponent<ParticleSystem>();
      }
      entityDisplay.Init();
    }
    
  }

  public override void Update()
  {
    base.Update();
    // The tile comes from the current local position, which may be mid-move, rather than from
    // gridX/gridZ.
    var hexCoordinates = HexCoordinates.FromPosition(transform.localPosition);
    HexCoordinates grid = new HexCoordinates(battleEntity.gridX, battleEntity.gridZ);
    HexCoordinates highest = HexGrid._instance.GetHighestTile(hexCoordinates);
    // No tile under the object: position and visibility are left unchanged this frame.
    if (highest == null)
    {
      return;
    }
    var highestPosition = HexCoordinates.ToWorldPosition(highest);
    var smoothXPosition = transform.localPosition.x;
    var smoothZPosition = transform.localPosition.z;
    // X and Z are kept as they are; only Y is replaced, by GroundY using the highest tile's world
    // height.
    transform.localPosition = new Vector3(smoothXPosition, HexGrid._instance.GroundY(transform.localPosition, highestPosition.y), smoothZPosition); 
    if (PlayerController._instance != null)
    {
      // Without a PlayerController, visible keeps its previous value.
      visible = PlayerController._instance.SeesObject(battleObject, hexCoordinates);
    }
    
    //make sure hasn't been updated this frame, before updating it, so that multiple gameobjects don't try to draw the same sprite...
    if(lastFrameVisible != visible)
    {
      if(visible)
      {
        BattleManager._instance.ShowMapObject(battleEntity.entityId);
      }
      else
      {
        BattleManager._instance.HideMapObject(battleEntity.entityId);
      }
    }
    // This is stored after the comparison. A change from hidden to seen therefore calls
    // ShowMapObject once, and nothing more happens until the value flips back.
    lastFrameVisible = visible;
    
  }
}

[RequireComponent(typeof(Translator))]
public class MeteorHelper : MonoBehaviour
{
  Translator translator;
  AbilityObjectSerializable mo;  // map object
  AbilityObjectManager aom;
  /// <summary>
  /// Current target Y, reduced by one step on each Animate call.
  /// </summary>
  float height;
  float originalHeight;
  float heightDeltaPerTurn;
  bool initialized;

  // Start is called before the first frame update
  public virtual void Start()
  {
    // The guard lets Animate call Start itself, so Animate works even if it runs before Unity's
    // Start.
    if(!initialized)
    {
      translator = GetComponent<Translator>();
      height = originalHeight = transform.localPosition.y;
      // The parent must carry an AbilityObjectManager whose battleEntity is an
      // AbilityObjectSerializable.
      aom = transform.parent.GetComponent<AbilityObjectManager>();
      mo = (AbilityObjectSerializable)aom.battleEntity;
      //setup the height delta:
      var turnsRemaining = mo.timer;
      // Example: height 6 and timer 2 give a step of 2, so three Animate calls lower the target
      // 6→4→2→0.
      heightDeltaPerTurn = height / (turnsRemaining + 1); /*add one, cuz the first frame will use this one...*/

      initialized = true;
    }
  }

  public virtual void Animate(float timeLimit)
  {
    Start();
    height -= heightDeltaPerTurn;
    var destination = new Vector3(transform.localPosition.x, height, transform.localPosition.z);
    // Moves linearly from the current position to the lowered target over timeLimit.
    translator.SetUpLinearMoveWithY(destination, 0f, timeLimit);
  }
}
