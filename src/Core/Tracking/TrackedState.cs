using Il2Cpp;

namespace PocketCompendium.Core.Tracking;

/// <summary>One monster's spawn state, as a renderer receives it.</summary>
public readonly struct TrackedState
{
  public SpawnState State
  {
    get;
    init;
  }

  public double? At
  {
    get;
    init;
  }

  public bool Estimate
  {
    get;
    init;
  }

  public StateSource Source
  {
    get;
    init;
  }

  public double? ObservedAt
  {
    get;
    init;
  }

  /// <summary>
  /// Negative means unknown or not applicable.
  /// </summary>
  public int GuardsLeft
  {
    get;
    init;
  }

  public int GuardsTotal
  {
    get;
    init;
  }

  public bool LastRollFailed
  {
    get;
    init;
  }

  public bool WaitsForEntry
  {
    get;
    init;
  }

  /// <summary>True when currently on the level; only then is Position a reading, not a last known.</summary>
  public bool IsUp => State == SpawnState.Up || State == SpawnState.InCombat;
}
