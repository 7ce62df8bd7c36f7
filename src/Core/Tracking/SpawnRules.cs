using System;
using Il2Cpp;

namespace PocketCompendium.Core.Tracking;

public sealed class SpawnRules
{
  public SpawnRules(SpawnOrigin origin, double respawnSeconds, double corpseSeconds,
    float chance, int windowStart, int windowEnd, bool summoned)
  {
    Origin = origin;
    RespawnSeconds = respawnSeconds;
    CorpseSeconds = corpseSeconds;
    Chance = chance;
    WindowStart = windowStart;
    WindowEnd = windowEnd;
    Summoned = summoned;
  }

  public SpawnOrigin Origin { get; }
  public double RespawnSeconds { get; }
  public double CorpseSeconds { get; }
  /// <summary>The spawn chance; 1 or more means every spawn.</summary>
  public float Chance { get; }
  public int WindowStart { get; }
  public int WindowEnd { get; }
  public bool Summoned { get; }

  /// <summary>
  /// A chance below 1 means each spawn is rolled.
  /// </summary>
  public bool Rolls => Chance < 1f;

  /// <summary>The roll as a percentage, for the panel to say.</summary>
  public int? ChancePercent => Rolls ? (int?)Math.Round(Chance * 100f) : null;
  /// <summary>
  /// Both hours at 0 means no window, so a window from midnight to midnight cannot be expressed.
  /// </summary>
  public bool HasWindow => WindowStart != 0 || WindowEnd != 0;
  /// <summary>
  /// Start after end means the window wraps past midnight, for example 20 to 6.
  /// </summary>
  public bool NightWindow => WindowStart > WindowEnd;

  /// <summary>Between a kill and the next spawn.</summary>
  public double KillToRespawnSeconds => CorpseSeconds + RespawnSeconds;
}
