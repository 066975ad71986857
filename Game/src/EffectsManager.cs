using System.Collections.Generic;
using UnityEngine;

public class EffectsManager : MonoBehaviour
{
  /// <summary>
  /// A sorted dictionary, so badges take arc slots in a stable order given by Effect's comparison.
  /// </summary>
  public SortedDictionary<Effect, EffectManager> effectManagers;
  public GameObject effectManagerPrefab;
  public BattleUnitManager bum;
  public Dictionary<EffectUtility.EffectEnum, List<Effect>> effectDict;
  const int outlineSamples = 8;   // samples per edge

  public void Refresh()
  {
    effectDict = new Dictionary<EffectUtility.EffectEnum, List<Effect>>();
    foreach (var item in bum.battleUnit.buffs)
    {
      if (!effectDict.ContainsKey(item.Key))
      {
        effectDict.Add(item.Key, new List<Effect>());
      }
      effectDict[item.Key].AddRange(item.Value);
    }
    foreach (var item in bum.battleUnit.debuffs)
    {
      if (!effectDict.ContainsKey(item.Key))
      {
        effectDict.Add(item.Key, new List<Effect>());
      }
      //We shouldn't be dealing with what's in the tech. Only the set of active effects counts.
      if (item.Key == EffectUtility.EffectEnum.Techs)
      {
        Debug.Log("test");
      }
      effectDict[item.Key].AddRange(item.Value);
    }
    RemoveOldEffectManagers();
    AddNewEffectManagers();
    SetEffectManagerAnchors();
  }

  private void AddNewEffectManagers()
  {
    //add new effect managers
    foreach (var item in effectDict)
    {
      foreach (var effectInstance in item.Value)
      {
        if (item.Key == EffectUtility.EffectEnum.Techs)
        {
          Debug.Log("test");
        }
        if (!effectManagers.ContainsKey(effectInstance))
        {
          var effectManager = Instantiate(effectManagerPrefab, transform).GetComponent<EffectManager>();
          effectManager.effectInstance = effectInstance;
          effectManagers.Add(effectInstance, effectManager);
        }
      }
    }
  }

  private void RemoveOldEffectManagers()
  {
    //remove old effect managers
    var keysToRemove = new List<Effect>();
    foreach (var item in effectManagers)
    {
      // A badge is dropped when its effect type is gone or that exact effect is no longer in the
      // list.
      if (!effectDict.ContainsKey(item.Key.effectType))
      {
        DestroyImmediate(item.Value.gameObject);
        keysToRemove.Add(item.Key);
      }
      else if (!effectDict[item.Key.effectType].Contains(item.Key))
      {
        DestroyImmediate(item.Value.gameObject);
        keysToRemove.Add(item.Key);
      }
    }
    foreach (var key in keysToRemove)
    {
      effectManagers.Remove(key);
    }
  }

  private void SetEffectManagerAnchors()
  {
    //Now set the anchors
    int slotsUsed = 0;
    int slots = effectManagers.Count;
    if (slots > MasterSettings.instance.internalSettings.numberOfVisibleEffects)
      slots = MasterSettings.instance.internalSettings.numberOfVisibleEffects;
    float arc = MasterSettings.instance.internalSettings.visibleEffectsArc;
    // Badges are spread evenly over the arc, centred on the far side; with arc 120 and 3 slots the
    // angles are 150, 180 and 210 degrees.
    float increment = arc / (slots + 1);
    float degree = ((360 - arc) / 2) + (arc / (slots + 1));
    foreach (var item in effectManagers)
    {
      // Badges past the visible limit are hidden, but still count toward slotsUsed.
      if (slotsUsed < slots)
      {
        item.Value.gameObject.SetActive(true);
        item.Value.smoothPosition.destination = new Vector3(Mathf.Sin((Mathf.Deg2Rad) * degree), 0, Mathf.Cos((Mathf.Deg2Rad) * degree)).normalized * (MasterSettings.instance.internalSettings.visibleEffectsDistanceFromCenter);
        degree += increment;
      }
      else
      {
        item.Value.gameObject.SetActive(false);
      }
      slotsUsed += 1;
    }
  }

  public void Awake()
  {
    effectManagers = new SortedDictionary<Effect, EffectManager>();
    effectManagerPrefab = Resources.Load("Prefab/EffectManager") as GameObject;
  }

  // Start is called before the first frame update
  public void Start()
  {
    Refresh();
  }

  // Update is called once per frame
  public void Update()
  {
    /*update pos, prob better off doing this in lateupdate? not sure...*/
    transform.position = bum.gameObject.transform.position;

    /* Lift each visible effect badge above any surrounding terrain. The container follows the unit
       exactly, so a high hex in front of its owner would otherwise swallow the whole indicator, and
       a badge on open ground must not sit under a bordering hill either. The lift is measured over
       the icon's world-space width (scale applied). */
    LiftEffectManagersAboveGround();
  }

  private void LiftEffectManagersAboveGround()
  {
    // prefabs and tooltip previews have no grid
    HexTerrain terrain = HexGrid._instance != null ? HexGrid._instance.terrain : null;
    foreach (var manager in effectManagers.Values)
    {
      if (!manager.gameObject.activeSelf)
        continue;

      var localPosition = manager.smoothPosition.destination;
      var sprite = manager.tooltipSpriteRenderer.sprite;
      // The half width covers the badge at its hovered 1.5× size, so it still clears the ground
      // when enlarged.
      float halfWidth = sprite != null
          ? Mathf.Max(sprite.bounds.extents.x, sprite.bounds.extents.y) * manager.originalScale.x * 1.5f
          : 0f;

      localPosition.y = IconLift(terrain, transform.position + new Vector3(localPosition.x, 0, localPosition.z),
          halfWidth, transform.position.y);
      manager.smoothPosition.destination = localPosition;
    }
  }

  /*How far the badge must be lifted (above the unit's feet) to clear the ground under it*/
  public static float IconLift(HexTerrain terrain, Vector3 centre, float halfWidth, float feetY)
  {
    if (terrain == null)
      return 0.03f;   // just above a unit's own level without ever clipping the unit itself

    const float clearance = 0.03f;

    // The result is never below the unit's feet, so the lift is at least the clearance.
    float highest = feetY;

    // sample the corners, edge midpoints and centre of the box
    for (int i = -1; i <= 1; ++i)
      for (int j = -1; j <= 1; ++j)
        highest = Mathf.Max(highest, terrain.GroundY(centre + new Vector3(i, 0, j) * halfWidth, feetY));

    var corners = new[]
    {
        centre + new Vector3(-halfWidth, 0, -halfWidth), centre + new Vector3(halfWidth, 0, -halfWidth),
        centre + new Vector3(halfWidth, 0, halfWidth),   centre + new Vector3(-halfWidth, 0, halfWidth),
    };

    // Follow every side in steps; where a step crosses into another hex, narrow down the crossing
    // so the surfaces on both sides of the border are counted.
    for (int i = 0; i < 4; ++i)
    {
      var a = corners[i];
      var b = corners[(i + 1) % 4];

      for (int f = 0; f < outlineSamples; ++f)
      {
        var from = Vector3.Lerp(a, b, f / (float)outlineSamples);
        var to = Vector3.Lerp(a, b, (f + 1) / (float)outlineSamples);

        highest = Mathf.Max(highest, terrain.GroundY(from, feetY));

        var tile = HexCoordinates.FromPosition(from);

        // both ends inside one hex: everything between is too, and the corner loop already
        // put the tile's own surface on the books
        if (SameTile(tile, HexCoordinates.FromPosition(to)))
          continue;

        // 16 halvings narrow the crossing to 1/65536 of a step, so samples land just on either
        // side of the hex border.
        for (int dive = 0; dive < 16; ++dive)
        {
          var mid = (from + to) / 2f;

          if (SameTile(tile, HexCoordinates.FromPosition(mid)))
            from = mid;
          else
            to = mid;
        }

        highest = Mathf.Max(highest, Mathf.Max(terrain.GroundY(from, feetY), terrain.GroundY(to, feetY)));
      }

      // a hex corner can poke into the icon even when no side and no edge midpoint of it does
      var tileOfA = HexCoordinates.FromPosition(a);
      var centreOfTile = HexTerrain.Centre(tileOfA.X, tileOfA.Z);

      for (int c = 0; c < 6; ++c)
      {
        var cornerPoint = centreOfTile + HexTerrain.Corner(c);

        // Corner returns x and z in its x and y fields, so y is compared against centre.z.
        if (Mathf.Abs(cornerPoint.x - centre.x) <= halfWidth && Mathf.Abs(cornerPoint.y - centre.z) <= halfWidth)
          highest = Mathf.Max(highest, terrain.GroundY(new Vector3(cornerPoint.x, 0, cornerPoint.y), feetY));
      }
    }

    return highest - feetY + clearance;
  }

  /*Whether two coordinates name the same tile*/
  static bool SameTile(HexCoordinates a, HexCoordinates b)
  {
    return a.X == b.X && a.Z == b.Z;
  }
}
