/*
 * Decides a monster's TrackedState from its SpawnRules and the current time. It works either from
 * a full host reading or from what a client saw plus its MonsterMemory. Host and Client pick a
 * case in a fixed order, then build the result with the shared helpers Dead, Window, NotPlaced and
 * Live. Nothing is stored; the answer depends only on the arguments and GameClock.
 */
using System;

namespace PocketCompendium.Core.Tracking;

/// <summary>
/// The whole answer about one monster, as a pure decision.
/// </summary>
public static class SpawnResolver
{
  /// <summary>
  /// Guard counts, known or not.
  /// </summary>
  private readonly struct Guards
  {
    /// <summary>
    /// An alive count of -1 means unknown, which Known reports and which reaches TrackedState as
    /// GuardsLeft.
    /// </summary>
    public static readonly Guards Unknown = new Guards(false, -1, 0);
    public Guards(bool ready, int alive, int total) { Ready = ready; Alive = alive; Total = total; }
    public bool Ready { get; }
    public int Alive { get; }
    public int Total { get; }
    public bool Known => Alive >= 0;
  }

  /// <summary>The state as the host reads it.</summary>
  public static TrackedState Host(SpawnRules rules, in HostReading reading, double now)
  {
    // Origins other than Placed have no respawn timer here: missing or dead gives NotPlaced, alive
    // gives Live.
    if (rules.Origin != SpawnOrigin.Placed)
    {
      if (!reading.Present || !reading.Alive)
        return NotPlaced(rules, reading.GuardsAlive, reading.GuardsTotal, StateSource.Host);
      return Live(reading.Engaged, StateSource.Host, now);
    }

    if (!reading.Started) return Unstarted(rules, in reading, now);

    if (reading.Alive)
    {
      // Alive outside its hours and not engaged counts as waiting for the window, measured from
      // now.
      if (!CountsAsUp(rules, reading.Engaged, now))
        return Window(rules, now, false, StateSource.Host, null);
      return Live(reading.Engaged, StateSource.Host, now);
    }

    return Dead(rules, reading.Deadline, now, false, StateSource.Host, reading.KilledAt,
      reading.LastRollFailed, new Guards(reading.SummonReady, reading.GuardsAlive, reading.GuardsTotal));
  }

  /// <summary>What one player's connection can still know.</summary>
  public static TrackedState Client(SpawnRules rules, in ClientReading reading,
    MonsterMemory memory, double now)
  {
    // The order sets priority: a live sighting wins, then closed hours, then unplaced origins with
    // unknown guards, then a remembered death, then an older sighting.
    if (reading.Spawned && reading.Alive && CountsAsUp(rules, reading.Engaged, now))
      return Live(reading.Engaged, StateSource.Sighting, now);

    if (rules.HasWindow && !GameClock.InWindow(now, rules.WindowStart, rules.WindowEnd))
      return Window(rules, now, false, StateSource.None, null);

    if (rules.Origin != SpawnOrigin.Placed)
      return NotPlaced(rules, -1, 0, StateSource.None);

    // The deadline is the death time plus corpse and respawn time, marked as an estimate; e.g. a
    // death at 1000 with 60 and 600 gives 1660.
    if (memory != null && memory.KnowsDeath)
      return Dead(rules, memory.DeathAt.Value + rules.KillToRespawnSeconds, now, true,
        memory.DeathSource, memory.DeathAt, false, Guards.Unknown);

    if (memory != null && memory.SeenUpAt.HasValue)
      return new TrackedState
      {
        State = SpawnState.Seen,
        Source = StateSource.Sighting,
        ObservedAt = memory.SeenUpAt,
        GuardsLeft = -1,
      };

    return new TrackedState { State = SpawnState.NotSeen, GuardsLeft = -1 };
  }

  /// <summary>
  /// An engaged monster counts as up even outside its window.
  /// </summary>
  internal static bool CountsAsUp(SpawnRules rules, bool engaged, double now) =>
    engaged || !rules.HasWindow || GameClock.InWindow(now, rules.WindowStart, rules.WindowEnd);

  private static TrackedState Unstarted(SpawnRules rules, in HostReading reading, double now)
  {
    // A future deadline or a summoned monster goes through Dead with no kill time; a rolling spawn
    // instead waits for someone to enter first.
    if (reading.Deadline > now || rules.Summoned)
      return Dead(rules, reading.Deadline, now, false, StateSource.Host, null, false,
        new Guards(reading.SummonReady, reading.GuardsAlive, reading.GuardsTotal));
    if (rules.Rolls)
      return new TrackedState { State = SpawnState.Due, Source = StateSource.Host, WaitsForEntry = true };
    if (rules.HasWindow && !GameClock.InWindow(now, rules.WindowStart, rules.WindowEnd))
      return Window(rules, now, false, StateSource.Host, null);
    return new TrackedState { State = SpawnState.Up, Source = StateSource.Host };
  }

  private static TrackedState Dead(SpawnRules rules, double deadline, double now, bool estimate,
    StateSource source, double? observedAt, bool lastRollFailed, Guards guards)
  {
    // The window is checked from when the timer runs out, not from now; e.g. a deadline of 1500 at
    // now 1000 checks 1500, and a past deadline checks now.
    double from = Math.Max(now, deadline);

    if (rules.HasWindow)
    {
      double? open = GameClock.FirstOpen(from, rules.WindowStart, rules.WindowEnd);
      // Closed at that moment, or never opening, gives Window measured from that same time.
      if (open == null || open.Value > from)
        return Window(rules, from, estimate, source, observedAt);
    }

    if (deadline > now)
      return new TrackedState
      {
        State = rules.Rolls ? SpawnState.Chance : estimate ? SpawnState.Estimated : SpawnState.Respawns,
        At = deadline,
        Estimate = estimate,
        Source = source,
        ObservedAt = observedAt,
        LastRollFailed = lastRollFailed,
        GuardsLeft = guards.Alive,
        GuardsTotal = guards.Total,
      };

    // A summoned monster shows its guards only when their count is known and the summon is not
    // ready; otherwise it is due.
    if (rules.Summoned && guards.Known && !guards.Ready)
      return new TrackedState
      {
        State = SpawnState.Guards,
        Source = source,
        ObservedAt = observedAt,
        GuardsLeft = guards.Alive,
        GuardsTotal = guards.Total,
      };

    return new TrackedState
    {
      State = SpawnState.Due,
      Estimate = estimate,
      Source = source,
      ObservedAt = observedAt,
      LastRollFailed = lastRollFailed,
      GuardsLeft = guards.Alive,
      GuardsTotal = guards.Total,
    };
  }

  private static TrackedState Window(SpawnRules rules, double from, bool estimate,
    StateSource source, double? observedAt) => new TrackedState
    {
      State = SpawnState.Window,
      At = GameClock.FirstOpen(from, rules.WindowStart, rules.WindowEnd),
      Estimate = estimate,
      Source = source,
      ObservedAt = observedAt,
      GuardsLeft = -1,
    };

  private static TrackedState NotPlaced(SpawnRules rules, int guardsAlive, int guardsTotal, StateSource source) =>
    rules.Origin == SpawnOrigin.Altar
      ? new TrackedState { State = SpawnState.Altar, Source = source, GuardsLeft = -1 }
      : new TrackedState { State = SpawnState.Guards, Source = source, GuardsLeft = guardsAlive, GuardsTotal = guardsTotal };

  private static TrackedState Live(bool engaged, StateSource source, double now) => new TrackedState
  {
    State = engaged ? SpawnState.InCombat : SpawnState.Up,
    Source = source,
    ObservedAt = now,
    GuardsLeft = -1,
  };
}
