/*
 * Tests how the boss list model groups, hides and sorts entries, without a game. Entry builds a
 * discovered entry, and Build runs the model for a player of level 20 in zone 1, as the results
 * below show.
 */
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Tracking;
using PocketCompendium.Features.BossList.Model;
using Xunit;

namespace PocketCompendium.Tests;

public class ListModelTests
{
    private static ListEntry Entry(string key, int zone, int level = 20, Tier tier = Tier.Boss, bool watched = false,
        SpawnState state = SpawnState.Up, double? at = null, float distance = float.NaN) => new()
    {
        Key = key, Zone = zone, Level = level, Tier = tier, Watched = watched, Discovered = true, Distance = distance,
        State = new TrackedState { State = state, At = at },
    };

    private static List<ListGroup> Build(ListFilter filter, params ListEntry[] entries)
    {
        var groups = new List<ListGroup>();
        ListModel.Build(entries, filter, 20, 1, groups);
        return groups;
    }

    [Fact]
    public void ThisZoneKeepsOtherZonesWatchedOnlyAndTheCurrentZoneLeads()
    {
        // Zone 1 leads; zone 0 stays only for its watched B, and zone 2, with nothing watched, is
        // left out.
        var groups = Build(new ListFilter(), Entry("A", 0), Entry("B", 0, watched: true), Entry("C", 1), Entry("D", 2));
        Assert.Equal([1, 0], groups.Select(g => g.Zone));
        Assert.Equal("1 watched", ListModel.CountText(groups[1], ZoneFilter.ThisZone));
        // With all zones the current zone still leads.
        groups = Build(new ListFilter { Zones = ZoneFilter.AllZones }, Entry("A", 0), Entry("C", 1), Entry("D", 2));
        Assert.Equal([1, 0, 2], groups.Select(g => g.Zone));
    }

    [Fact]
    public void HiddenEntriesAreCountedWithTheReasonAndWatchedOnesStay()
    {
        var filter = new ListFilter { Elites = false, Levels = LevelFilter.NearMine };
        var group = Build(filter, Entry("A", 1, tier: Tier.Elite), Entry("B", 1, tier: Tier.Elite, watched: true), Entry("C", 1))[0];
        // The watched elite stays though elites are hidden, so 2 of 3 show and one is counted by
        // its reason.
        Assert.Equal(("1 more of tiers you hide", "2 of 3"), (group.HiddenText, ListModel.CountText(group, ZoneFilter.ThisZone)));
        // From level 20, both 31 and 9 are more than 10 levels away.
        Assert.Equal("2 more than 10 levels from yours", Build(filter, Entry("A", 1, level: 31), Entry("B", 1, level: 9))[0].HiddenText);
        // Two different reasons fall back to the general text.
        Assert.Equal("2 more hidden by your filters", Build(filter, Entry("A", 1, level: 31), Entry("B", 1, tier: Tier.Elite))[0].HiddenText);
        filter = new ListFilter { Levels = LevelFilter.NotTrivial };
        Assert.Equal("1 more far below your level", Build(filter, Entry("A", 1, level: 5))[0].HiddenText);
        filter = new ListFilter { Levels = LevelFilter.Custom, From = 25, To = 30 };
        // The default level 20 lies outside 25 to 30.
        Assert.Equal("1 more outside levels 25 to 30", Build(filter, Entry("A", 1))[0].HiddenText);
    }

    [Fact]
    public void ByStateUpComesFirstNearestFirstThenTheSoonestToSpawn()
    {
        var entries = new[]
        {
            Entry("Late", 1, state: SpawnState.Respawns, at: 900), Entry("Due", 1, state: SpawnState.Due),
            Entry("Far", 1, distance: 50), Entry("Soon", 1, state: SpawnState.Window, at: 100), Entry("Near", 1, distance: 5),
        };
        var group = Build(new ListFilter(), entries)[0];
        // By state the up entries lead, nearest first (5 before 50), then Window at 100, Respawns
        // at 900 and Due last.
        Assert.Equal(["Near", "Far", "Soon", "Late", "Due"], group.Rows.Select(i => entries[i].Key));
        group = Build(new ListFilter { Sort = SortOrder.Distance }, entries)[0];
        // Sorted by distance the up entries still lead, then Due, Late and Soon.
        Assert.Equal(["Near", "Far", "Due", "Late", "Soon"], group.Rows.Select(i => entries[i].Key));
    }
}
