namespace PocketCompendium.Core.Tracking;

/// <summary>
/// Where a tracked monster stands. The numbers go over the network to players who share, so they are
/// fixed and never reordered; 0 is NotSeen, so a default state reads as unknown.
/// </summary>
public enum SpawnState
{
  NotSeen = 0,
  Up = 1,
  InCombat = 2,
  Respawns = 3,
  Estimated = 4,
  Chance = 5,
  Window = 6,
  Due = 7,
  Guards = 8,
  Altar = 9,
  Seen = 10,
}

/// <summary>
/// Where a state's facts came from. The names are written to the memory files, so they stay as they
/// are.
/// </summary>
public enum StateSource
{
  None = 0,
  Host,
  Shared,
  Sighting,
  SeenDeath,
  SeenCorpse,
  KillNotice,
  Renewal,
}

/// <summary>How a tracked monster comes into the world.</summary>
public enum SpawnOrigin
{
  // Placed in the world, respawning on its own timer.
  Placed,
  // Raised by an altar event's waves.
  Altar,
  // Spawned in place of another monster when that one dies.
  Placeholder,
}

public enum LevelBand
{
  Gray,
  Green,
  White,
  Yellow,
  Red,
  Skull,
}
