/*
 * Turns seconds and TrackedState values into short English text: long and short timers, minutes,
 * time ago, the row value, the minimap caption, and a 0 to 1 fill for the respawn bar. Negative
 * durations are clamped to zero.
 */
using System;

namespace PocketCompendium.Core.Tracking;

/// <summary>
/// How long, in words.
/// </summary>
public static class StateText
{
  public static string Countdown(double seconds)
  {
    // Seconds round up, so 0.2 shows 0:01; under an hour it is m:ss. From an hour on, minutes also
    // round up: 3600 gives 1h 00m and 3601 gives 1h 01m.
    int whole = (int)Math.Ceiling(Math.Max(0, seconds));
    if (whole < 3600) return $"{whole / 60}:{whole % 60:00}";
    int minutes = (whole + 59) / 60;
    return $"{minutes / 60}h {minutes % 60:00}m";
  }

  public static string Minutes(double seconds)
  {
    // Never less than 1 min; 30 seconds and 0 both show 1 min, and 3600 shows 1h 00m.
    int whole = Math.Max(1, (int)Math.Ceiling(Math.Max(0, seconds) / 60));
    return whole >= 60 ? $"{whole / 60}h {whole % 60:00}m" : $"{whole} min";
  }

  public static string Hours(SpawnRules rules) =>
    $"{rules.WindowStart:00}:00 to {rules.WindowEnd:00}:00";

  public static string Short(double seconds)
  {
    int whole = (int)Math.Ceiling(Math.Max(0, seconds));
    if (whole < 3600) return $"{whole / 60}:{whole % 60:00}";
    int minutes = (whole + 59) / 60;
    return $"{minutes / 60}h{minutes % 60:00}";
  }

  public static string Ago(double seconds)
  {
    // Minutes round down: 125 gives 2 min ago, 3720 gives 1h 02m ago.
    if (seconds < 60) return "just now";
    int minutes = (int)Math.Floor(seconds / 60);
    return minutes >= 60 ? $"{minutes / 60}h {minutes % 60:00}m ago" : $"{minutes} min ago";
  }

  /// <summary>The value a row shows at the end of its name.</summary>
  public static string Value(in TrackedState state, double now)
  {
    string tilde = state.Estimate ? "~" : "";
    switch (state.State)
    {
      case SpawnState.Up: return "Up";
      case SpawnState.InCombat: return "In combat";
      case SpawnState.Respawns:
      case SpawnState.Estimated:
      case SpawnState.Chance:
        return tilde + Countdown(state.At.Value - now);
      case SpawnState.Window:
        return state.At == null ? "Never" : tilde + Minutes(state.At.Value - now);
      case SpawnState.Due: return "Due";
      case SpawnState.Guards:
        return state.GuardsLeft < 0 ? "Guards" : $"{state.GuardsLeft} left";
      case SpawnState.Altar: return "Altar";
      case SpawnState.Seen: return "Seen up";
      default: return "Not seen";
    }
  }

  /// <summary>What fits on the minimap icon.</summary>
  public static string Caption(in TrackedState state, double now)
  {
    string tilde = state.Estimate ? "~" : "";
    switch (state.State)
    {
      case SpawnState.Up:
      case SpawnState.InCombat:
        return "Up";
      case SpawnState.Respawns:
      case SpawnState.Estimated:
      case SpawnState.Chance:
        return tilde + Short(state.At.Value - now);
      case SpawnState.Window:
        // Rounded up to whole minutes with a floor of 1; 90 seconds gives 2m.
        return state.At == null ? "" : tilde + Math.Max(1, (int)Math.Ceiling((state.At.Value - now) / 60)) + "m";
      case SpawnState.Due: return "Due";
      case SpawnState.Guards: return state.GuardsLeft < 0 ? "" : state.GuardsLeft.ToString();
      case SpawnState.Altar: return "Altar";
      case SpawnState.Seen: return "Seen";
      default: return "?";
    }
  }

  /// <summary>How much total respawn is left, as a fill.</summary>
  public static float Remaining(in TrackedState state, SpawnRules rules, double now)
  {
    if (state.At is not double at) return 0;
    if (state.State != SpawnState.Respawns && state.State != SpawnState.Chance &&
        state.State != SpawnState.Estimated)
      return 0;
    // After an observed kill the bar spans corpse plus respawn time; after a failed roll or
    // without a kill time it spans only the respawn. E.g. 150 seconds left of 600 gives 0.25.
    double from = state.ObservedAt != null && !state.LastRollFailed
      ? rules.KillToRespawnSeconds : rules.RespawnSeconds;
    return from <= 0 ? 0 : (float)Math.Min(1, Math.Max(0, (at - now) / from));
  }
}
