/*
 * Builds the rich-text tooltip for one tracked monster in a single shared StringBuilder. It writes
 * a coloured name header with tier, level and zone, then the spawn rule, the current state, an
 * optional block of source, distance and kill lines, and a click hint. Build clears the builder
 * and then calls the Append helpers in a fixed order, so those helpers only work inside a Build
 * call. Kill counts come from the local player's bossesKilled map, which Discovered also reads,
 * and Compass turns a direction vector into one of eight compass words.
 */
using System.Text;
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Text;
using PocketCompendium.Core.Ui;
using UnityEngine;
using Il2Cpp;

namespace PocketCompendium.Core.Tracking;

/// <summary>
/// The tooltip text for a single tracked monster.
/// </summary>
internal static class MonsterTooltip
{
  /// <summary>
  /// Every Build call reuses this builder and clears it first; the result is returned as a new
  /// string from ToString.
  /// </summary>
  private static readonly StringBuilder Text = new StringBuilder();
  /// <summary>
  /// A line holding a half-size space, used as a small vertical gap between sections.
  /// </summary>
  private const string SectionGap = "\n<size=50%> </size>";

  public static string Build(TrackedMonster monster, double now, bool named, bool watched,
    float? distance = null, Vector2 direction = default)
  {
    TrackedState state = monster.State;
    // May be empty; then the header leaves the zone out and AppendState says "the zone" instead.
    string zone = GameText.ZoneName("", monster.Zone);
    Text.Clear();

    // RGB hex without alpha, for the <color=#...> tag that follows.
    string tierHex = ColorUtility.ToHtmlStringRGB(Theme.Readable(GameAccess.TierColor(monster.Tier)));
    Text.Append("<b><color=#").Append(tierHex).Append('>')
      .Append(named ? GameText.EntityName(monster.Key) : "???").Append("</color></b>\n");
    Text.Append("<size=90%><color=#A3B0BF>").Append(TierWord(monster.Tier)).Append(" · ")
      .Append(GameText.Level(monster.Level));
    if (!string.IsNullOrEmpty(zone)) Text.Append(" · ").Append(zone);
    Text.Append("</color></size>").Append(SectionGap);

    AppendRule(monster);
    AppendState(monster, now, zone);
    // Marks where the optional source, distance and kill lines begin, so a gap is added before
    // them only if at least one of them was written.
    int measurementStart = Text.Length;
    AppendSource(in state, now);
    // The label says "Altar" for altar monsters and "Spawn point" for the rest; the distance is
    // rounded to whole yards.
    if (distance.HasValue)
      Text.Append("\n<color=#A3B0BF>")
        .Append(monster.Rules.Origin == SpawnOrigin.Altar ? "Altar" : "Spawn point")
        .Append("</color> ")
        .Append(Mathf.RoundToInt(distance.Value)).Append(" yd ").Append(Compass(direction));
    int kills = Kills(monster.Key);
    if (kills > 0)
      Text.Append("\n<color=#A3B0BF>Your kills</color> ").Append(kills);
    // Inserting at the saved position puts the gap above the block; when nothing was appended, no
    // empty gap is left behind.
    if (Text.Length > measurementStart)
      Text.Insert(measurementStart, SectionGap);

    Text.Append(SectionGap).Append("\n<size=90%><color=#6B7684>")
      .Append(watched ? "Click to stop watching." : "Click to watch.")
      .Append(" Shift-click opens the Bestiary.</color></size>");
    // Runs last so it works on the finished text.
    Wrapping.KeepLastWordsTogether(Text);
    return Text.ToString();
  }

  /// <summary>Whether the local player has killed this monster at least once.</summary>
  public static bool Discovered(string key)
  {
    Player player = Player.localPlayer;
    // False when there is no local player or no kill map yet.
    return player != null && player.bossesKilled != null && player.bossesKilled.ContainsKey(key);
  }

  /// <summary>
  /// The local player's kill count for this monster.
  /// </summary>
  private static int Kills(string key)
  {
    Player player = Player.localPlayer;
    // Zero when the player, the map or the entry is missing; Build prints the kill line only when
    // the count is above zero.
    return player != null && player.bossesKilled != null &&
      player.bossesKilled.TryGetValue(key, out int count) ? count : 0;
  }

  private static void AppendRule(TrackedMonster monster)
  {
    SpawnRules rules = monster.Rules;
    Text.Append('\n');
    // Altar and placeholder monsters return early with their own sentence; only other origins
    // reach the respawn timing text below.
    switch (rules.Origin)
    {
      case SpawnOrigin.Altar:
        Text.Append("Spawns only in an altar event");
        if (monster.AltarItem != null)
          Text.Append(", started with ").Append(monster.AltarItem.LocalizedName());
        Text.Append('.');
        return;
      case SpawnOrigin.Placeholder:
        // The world boss is named after the first entry in Guards.
        string worldBoss = GameText.EntityName(monster.Guards[0].name);
        // In guards state with some guards left, the next death brings it; with zero left, the
        // boss must respawn first; any other case, including an unknown count of -1, gives the
        // plain wording.
        if (monster.State.State == SpawnState.Guards && monster.State.GuardsLeft > 0)
          Text.Append("Spawns the next time ").Append(worldBoss).Append(" dies.");
        else if (monster.State.State == SpawnState.Guards && monster.State.GuardsLeft == 0)
          Text.Append("Spawns once ").Append(worldBoss).Append(" has respawned and dies again.");
        else
          Text.Append("Spawns when ").Append(worldBoss).Append(" dies.");
        return;
    }
    Text.Append("Respawns ").Append(StateText.Minutes(rules.KillToRespawnSeconds))
      .Append(" after each kill.");
    if (rules.ChancePercent is int roll)
      Text.Append(" Each spawn has a <b>").Append(roll).Append("% chance</b>.");
    if (rules.Summoned)
      Text.Append(" It spawns only while all ").Append(monster.Guards.Length)
        .Append(" of its guards are dead at the same time.");
    // A window whose start is later than its end runs over midnight and counts as night; e.g. 20
    // and 6 read "from 20:00 until it leaves at 06:00".
    if (rules.HasWindow)
      Text.Append(rules.NightWindow ? " Only at night, from " : " Only by day, from ")
        .Append(rules.WindowStart.ToString("00")).Append(":00 until it leaves at ")
        .Append(rules.WindowEnd.ToString("00")).Append(":00.");
  }

  private static void AppendState(TrackedMonster monster, double now, string zone)
  {
    TrackedState state = monster.State;
    SpawnRules rules = monster.Rules;
    string prefix = state.Estimate ? "about " : "";
    string where = string.IsNullOrEmpty(zone) ? "the zone" : zone;
    // Up, in-combat and altar states add no state line here.
    if (state.State == SpawnState.Up || state.State == SpawnState.InCombat ||
      state.State == SpawnState.Altar)
      return;
    // A placeholder in guards state is already described by AppendRule, so nothing is repeated.
    if (state.State == SpawnState.Guards && rules.Origin == SpawnOrigin.Placeholder)
      return;
    Text.Append('\n');
    switch (state.State)
    {
      case SpawnState.Respawns:
      case SpawnState.Estimated:
        // For these states At holds the deadline, so At minus now is the time left.
        Text.Append("Next spawn in ").Append(prefix).Append("<b>")
          .Append(StateText.Countdown(state.At.Value - now)).Append("</b>.");
        return;
      case SpawnState.Chance:
        if (state.LastRollFailed)
          Text.Append("The last roll failed. ");
        Text.Append("The next roll is in ").Append(prefix).Append("<b>")
          .Append(StateText.Countdown(state.At.Value - now)).Append("</b>, then every ")
          .Append(StateText.Minutes(rules.RespawnSeconds)).Append('.');
        return;
      case SpawnState.Due:
        if (state.WaitsForEntry)
        {
          Text.Append("Nobody has entered ").Append(where).Append(" since the world started. ")
            .Append("When someone does, it waits ")
            .Append(StateText.Minutes(rules.RespawnSeconds)).Append(", then rolls.");
          return;
        }
        if (state.Estimate)
          Text.Append("Its estimated time has passed, so it may be up.");
        else if (rules.Rolls)
          Text.Append("Its roll is due. It happens when someone is in ").Append(where).Append('.');
        else
          Text.Append("Its time has passed. It spawns when someone is in ").Append(where).Append('.');
        return;
      case SpawnState.Window:
        // At is null when the window never opens; the time left is rounded up to whole minutes
        // here instead of shown as a countdown.
        Text.Append(state.At.HasValue
          ? "Next spawn in " + prefix + "<b>" + StateText.Minutes(state.At.Value - now) + "</b>."
          : "It never spawns.");
        return;
      case SpawnState.Guards:
        // A negative count means the guards could not be counted.
        if (state.GuardsLeft >= 0)
          Text.Append("<b>").Append(state.GuardsLeft).Append(" of ").Append(state.GuardsTotal)
            .Append("</b> guards are alive.");
        else
          Text.Append("Its guards are out of sight.");
        return;
      case SpawnState.Seen:
        Text.Append("Seen up ").Append(StateText.Ago(now - state.ObservedAt.Value)).Append('.');
        return;
      default:
        Text.Append("Not seen on this server yet.");
        return;
    }
  }

  private static void AppendSource(in TrackedState state, double now)
  {
    // Nothing is written without an observation time.
    if (state.ObservedAt is not double observed) return;
    string ago = StateText.Ago(now - observed);
    // Sources not listed here, such as sightings, write no line.
    switch (state.Source)
    {
      case StateSource.Host:
      case StateSource.Shared:
        // Live states set ObservedAt to the current time, so a "Killed" line would be wrong while
        // the monster is up.
        if (state.State == SpawnState.Up || state.State == SpawnState.InCombat) return;
        Text.Append("\n<color=#A3B0BF>Killed</color> ").Append(ago);
        return;
      case StateSource.KillNotice:
        Text.Append("\n<color=#A3B0BF>Killed</color> ").Append(ago)
          .Append(", from the server's kill notice");
        return;
      case StateSource.SeenDeath:
        Text.Append("\n<color=#A3B0BF>Killed</color> ").Append(ago).Append(", seen by you");
        return;
      case StateSource.SeenCorpse:
        Text.Append("\n<color=#A3B0BF>Corpse found</color> ").Append(ago)
          .Append(", so it may spawn a little later");
        return;
    }
  }

  /// <summary>
  /// Any tier other than Boss or Elite reads as Fabled.
  /// </summary>
  private static string TierWord(Tier tier) => tier switch
  {
    Tier.Boss => "Boss",
    Tier.Elite => "Elite",
    _ => "Fabled",
  };

  private static string Compass(Vector2 direction)
  {
    // Atan2 gives degrees counterclockwise from east; the double modulo maps negatives into 0 to
    // 360, each 45° step is one sector, and % 8 folds 360 back to east. E.g. (-1,-1) gives -135°,
    // then 225°, then 5, southwest; 350° rounds to 8, which becomes 0, east.
    int index = Mathf.RoundToInt((Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg % 360 + 360) % 360 / 45) % 8;
    return index switch
    {
      0 => "east",
      1 => "northeast",
      2 => "north",
      3 => "northwest",
      4 => "west",
      5 => "southwest",
      6 => "south",
      _ => "southeast",
    };
  }
}
