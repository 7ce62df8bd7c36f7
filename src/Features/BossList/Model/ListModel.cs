/*
 * Turns a flat list of boss entries into per-zone groups for the panel. Build walks the entries
 * once and creates a group the first time a zone appears. Each entry is counted, then either its
 * index goes into Rows or the reasons HiddenBy returns are merged into that zone's flags. After
 * the walk, each group's rows are sorted by the chosen order, with the entry key breaking ties,
 * and the hidden entries get one summary line worded from the combined flags. The current zone's
 * group then goes first. Watched entries skip every filter.
 */
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Tracking;

namespace PocketCompendium.Features.BossList.Model;

/// <summary>
/// Rows holds indices into the entries list given to Build, so it only means something next to that
/// list. Total is Rows plus Hidden.
/// </summary>
public sealed class ListGroup
{
    public int Zone;
    public bool Current;
    public readonly List<int> Rows = new();
    public int Total;
    public int Watched;
    public int Hidden;
    public string HiddenText = "";
}

/// <summary>
/// Grouping, filtering and ordering of the boss list.
/// </summary>
public static class ListModel
{
    // Why entries were hidden, combined per zone.
    [Flags]
    private enum Reason
    {
        /// <summary>
        /// These are flags, so the reasons from many entries OR into one value per zone, and
        /// HiddenText then matches that whole value.
        /// </summary>
        None = 0,
        Tier = 1,
        Above = 2,
        Below = 4,
        Range = 8,
        Undiscovered = 16,
    }

    /// <summary>
    /// NearMine keeps entries within this many levels either way: for a player at level 30 it keeps
    /// 20 to 40, hides 41 as Above and hides 19 as Below.
    /// </summary>
    private const int NearLevels = 10;

    /// <summary>
    /// The groups to draw, current zone first and the rest by zone.
    /// </summary>
    public static void Build(IReadOnlyList<ListEntry> entries, ListFilter filter, int playerLevel,
        int currentZone, List<ListGroup> groups)
    {
        // The caller owns groups; it is cleared and refilled, so one list can be reused on every
        // refresh.
        groups.Clear();
        var byZone = new Dictionary<int, ListGroup>();
        var reasons = new Dictionary<int, Reason>();
        for (int i = 0; i < entries.Count; i++)
        {
            var entry = entries[i];
            var current = entry.Zone == currentZone;
            // The Zones toggle gates whole zones: current and watched always get one, and
            // the others only while it shows them.
            if (!current && filter.Zones == ZoneFilter.ThisZone && !entry.Watched) continue;

            if (!byZone.TryGetValue(entry.Zone, out var group))
            {
                // Current is taken from the first entry seen, which is safe because every entry in
                // the zone gives the same answer.
                group = new ListGroup { Zone = entry.Zone, Current = current };
                byZone[entry.Zone] = group;
                groups.Add(group);
                // Seeded here so the |= below always finds the key.
                reasons[entry.Zone] = Reason.None;
            }

            group.Total++;
            if (entry.Watched) group.Watched++;

            var reason = entry.Watched ? Reason.None : HiddenBy(in entry, filter, playerLevel);
            if (reason == Reason.None) group.Rows.Add(i);
            else
            {
                group.Hidden++;
                reasons[entry.Zone] |= reason;
            }
        }

        foreach (var group in groups)
        {
            // Sorting waits until every row is collected; the lambda maps indices back to entries.
            group.Rows.Sort((a, b) => Compare(entries[a], entries[b], filter.Sort));
            group.HiddenText = group.Hidden > 0 ? HiddenText(group.Hidden, reasons[group.Zone], filter) : "";
        }

        // A group whose rows are all hidden still shows, to say so.
        groups.RemoveAll(group => group.Rows.Count == 0 && group.Hidden == 0);
        // The current zone leads, then the rest follow in ascending zone number.
        groups.Sort((a, b) => a.Current != b.Current
            ? a.Current ? -1 : 1
            : a.Zone.CompareTo(b.Zone));
    }

    /// <summary>What the row count says; other zones count only their watched entries while gated.</summary>
    public static string CountText(ListGroup group, ZoneFilter zones) =>
        !group.Current && zones == ZoneFilter.ThisZone ? $"{group.Watched} watched"
        : group.Rows.Count == group.Total ? group.Rows.Count.ToString()
        : $"{group.Rows.Count} of {group.Total}";

    private static Reason HiddenBy(in ListEntry entry, ListFilter filter, int playerLevel)
    {
        var reason = Reason.None;
        // Any tier other than Boss or Elite is governed by the Fabled toggle.
        var enabled = entry.Tier switch
        {
            Tier.Boss => filter.Bosses,
            Tier.Elite => filter.Elites,
            _ => filter.Fabled,
        };
        if (!enabled) reason |= Reason.Tier;

        // Positive when the entry is above the player.
        var away = entry.Level - playerLevel;
        switch (filter.Levels)
        {
            case LevelFilter.NotTrivial:
                if (LevelBands.Of(entry.Level, playerLevel) == LevelBand.Gray) reason |= Reason.Below;
                break;
            case LevelFilter.NearMine:
                if (away > NearLevels) reason |= Reason.Above;
                else if (away < -NearLevels) reason |= Reason.Below;
                break;
            case LevelFilter.Custom:
                // Bounds are inclusive: with From 1 and To 100, levels 1 and 100 both stay.
                if (entry.Level < filter.From || entry.Level > filter.To) reason |= Reason.Range;
                break;
        }

        // Silhouette and Show both keep undiscovered entries.
        if (!entry.Discovered && filter.Undiscovered == UndiscoveredFilter.Hide) reason |= Reason.Undiscovered;
        return reason;
    }

    private static string HiddenText(int count, Reason reasons, ListFilter filter)
    {
        var plain = $"{count} more";
        // Only an exact combination gets specific wording. Under NearMine, a zone with entries on
        // both sides gives "3 more than 10 levels from yours". Mixed kinds, such as Tier with
        // Undiscovered, fall to the default.
        switch (reasons)
        {
            case Reason.Above:
                return $"{count} more than {NearLevels} levels above you";
            case Reason.Below:
                // Below can come from NotTrivial or from NearMine, and only one level filter is
                // active per Build, so Levels picks the wording.
                return filter.Levels == LevelFilter.NotTrivial
                    ? $"{plain} far below your level"
                    : $"{count} more than {NearLevels} levels below you";
            case Reason.Above | Reason.Below:
                return $"{count} more than {NearLevels} levels from yours";
            case Reason.Range:
                return $"{plain} outside levels {filter.From} to {filter.To}";
            case Reason.Tier:
                return $"{plain} of tiers you hide";
            case Reason.Undiscovered:
                return $"{plain} not in your Bestiary yet";
            default:
                return $"{plain} hidden by your filters";
        }
    }

    private static int Compare(in ListEntry a, in ListEntry b, SortOrder sort)
    {
        // SortOrder.State and SortOrder.Zone both use state order, since rows are already grouped
        // by zone.
        int comparison = sort switch
        {
            SortOrder.Distance => CompareDistance(in a, in b),
            SortOrder.Level => a.Level.CompareTo(b.Level),
            _ => CompareState(in a, in b),
        };
        // The ordinal key compare gives a fixed order whenever the chosen comparison ties.
        return comparison == 0 ? string.CompareOrdinal(a.Key, b.Key) : comparison;
    }

    private static int CompareState(in ListEntry a, in ListEntry b)
    {
        // A lower rank sorts first. Among timed rows, a null At counts as double.MaxValue, so rows
        // with no time go last.
        int byState = Rank(a.State.State).CompareTo(Rank(b.State.State));
        if (byState != 0) return byState;

        // Up rows lead with the nearest target; timed rows lead with what is due soonest.
        return a.State.IsUp
            ? CompareDistance(in a, in b)
            : (a.State.At ?? double.MaxValue).CompareTo(b.State.At ?? double.MaxValue);
    }

    private static int CompareDistance(in ListEntry a, in ListEntry b)
    {
        // A NaN distance means it is unknown. Known distances sort ahead of unknown ones, and two
        // unknowns tie so the key decides.
        bool aKnown = !float.IsNaN(a.Distance);
        bool bKnown = !float.IsNaN(b.Distance);
        if (aKnown != bKnown) return aKnown ? -1 : 1;
        return aKnown ? a.Distance.CompareTo(b.Distance) : 0;
    }

    // Up rows first, then rows counting towards a spawn, then due, guarded, seen,
    // altar-bound and the rest.
    private static int Rank(SpawnState state) => state switch
    {
        SpawnState.Up or SpawnState.InCombat => 0,
        SpawnState.Respawns or SpawnState.Estimated or SpawnState.Chance or SpawnState.Window => 1,
        SpawnState.Due => 2,
        SpawnState.Guards => 3,
        SpawnState.Seen => 4,
        SpawnState.Altar => 5,
        _ => 6,
    };
}
