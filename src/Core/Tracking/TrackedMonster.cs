/*
 * Holds one tracked monster: fixed data set once in the constructor, with Key taken from the
 * definition's name and Level from its current level, plus State and internal fields that other
 * tracking code updates as readings come in.
 */
using System;
using Il2Cpp;
using PocketCompendium.Core.Game;
using UnityEngine;

namespace PocketCompendium.Core.Tracking;

public sealed class TrackedMonster
{
  internal TrackedMonster(int index, Monster definition, Monster placed, Tier tier, SpawnRules rules,
    int zone, Vector2 where, Monster[] guards, ScriptableItem altarItem)
  {
    Index = index;
    Key = definition.name;
    Definition = definition;
    Placed = placed;
    Tier = tier;
    Level = definition.level.current;
    Rules = rules;
    Zone = zone;
    Where = where;
    Guards = guards;
    AltarItem = altarItem;
  }

  public string Key { get; }
  public int Index { get; }
  public Monster Definition { get; }
  public Monster Placed { get; }
  public Tier Tier { get; }
  public int Level { get; }
  public SpawnRules Rules { get; }
  public int Zone { get; }
  public Vector2 Where { get; }

  /// <summary>The live position while up, otherwise the spawn point.</summary>
  public Vector2 Position
  {
    get
    {
      if (!State.IsUp) return Where;
      // The placed instance is preferred over Live; a missing or inactive body falls back to the
      // spawn point.
      Monster body = Placed != null ? Placed : Live;
      if (body == null || !body.gameObject.activeInHierarchy) return Where;
      return body.transform.position;
    }
  }

  public ScriptableItem AltarItem { get; }
  public TrackedState State { get; internal set; }
  internal Monster[] Guards { get; }
  internal Monster Live { get; set; }
  internal bool WasAlive { get; set; }
  internal bool WasDead { get; set; }
  internal double LastDeadline { get; set; }
  internal bool RollFailed { get; set; }
  internal double? KilledAt { get; set; }
}
