/*
 * Unit tests for the tracking rules away from the network. They cover the watchlist saved in
 * preferences and how SpawnResolver turns rules plus a host or client reading into a state. They
 * also cover how WorldMemory records sightings and deaths and round-trips its text, and the game
 * clock, state texts and level bands. Times are in seconds, with a 3600 s game day of 150 s hours.
 */
using PocketCompendium.Core.Tracking;
using Xunit;
using static Example.Host;

namespace PocketCompendium.Tests;

public class WatchlistTests : ModRun
{
    [Fact]
    public void ToggledKeysAreSavedAndReadBackAndAnEmptyKeyIsIgnored()
    {
        Watchlist.Current.Toggle("Ogre");
        Watchlist.Current.Toggle("Wolf");
        // A second toggle removes the key again.
        Watchlist.Current.Toggle("Wolf");
        var version = Watchlist.Current.Version;
        // An empty key changes nothing, so Version stays put.
        Watchlist.Current.Toggle("");
        Assert.Equal(version, Watchlist.Current.Version);
        Restart();
        Assert.True(Watchlist.Current.Contains("Ogre"));
        Assert.False(Watchlist.Current.Contains("Wolf"));
        Assert.Contains("Monsters = [\"Ogre\"]", File.ReadAllText(Path.Combine("UserData", "MelonPreferences.cfg")));
    }
}

public class SpawnResolverTests
{
    private static SpawnRules Rules(float chance = 1f, int start = 0, int end = 0, bool summoned = false) =>
        new(SpawnOrigin.Placed, 600, 60, chance, start, end, summoned);

    [Fact]
    public void BeforeTheGameStartsAMonsterItsSavedDeadlineOrItsRollDecides()
    {
        // The saved deadline 500 is after now (100), so it decides the state.
        Assert.Equal(SpawnState.Respawns, SpawnResolver.Host(Rules(), new HostReading { Present = true, Deadline = 500 }, 100).State);
        // Without a deadline, a chance below 1 leaves it Due, waiting for the monster to enter.
        var due = SpawnResolver.Host(Rules(chance: 0.5f), new HostReading { Present = true }, 100);
        Assert.Equal(SpawnState.Due, due.State);
        Assert.True(due.WaitsForEntry);
        Assert.Equal(SpawnState.Up, SpawnResolver.Host(Rules(), new HostReading { Present = true }, 100).State);
    }

    [Fact]
    public void ASummonedMonsterWaitsOnKnownGuardsOnly()
    {
        // Two of three guards alive and no summon ready: the monster is held on its guards.
        var held = new HostReading { Present = true, Started = true, Deadline = 50, GuardsAlive = 2, GuardsTotal = 3 };
        Assert.Equal(SpawnState.Guards, SpawnResolver.Host(Rules(summoned: true), held, 100).State);
        held.SummonReady = true;
        Assert.Equal(SpawnState.Due, SpawnResolver.Host(Rules(summoned: true), held, 100).State);
        held.Started = false;
        // Without Started, the known guards no longer hold it.
        Assert.Equal(SpawnState.Due, SpawnResolver.Host(Rules(summoned: true), held, 100).State);
        var memory = new MonsterMemory { DeathAt = 0, DeathSource = StateSource.KillNotice };
        // The client knows no guards, so a kill notice at 0 seen at 1000 gives Due.
        Assert.Equal(SpawnState.Due, SpawnResolver.Client(Rules(summoned: true), new ClientReading(), memory, 1000).State);
    }

    [Fact]
    public void ADeadlineInsideAClosedWindowWaitsForTheWindow()
    {
        // Day hours 6 to 18; dead until hour 2 of the day (300 s), so it opens at hour 6 (900 s).
        var state = SpawnResolver.Host(Rules(start: 6, end: 18),
            new HostReading { Present = true, Started = true, Deadline = 300 }, 100);
        Assert.Equal(SpawnState.Window, state.State);
        Assert.Equal(900, state.At);
        // At 100 s (hour 0.67, outside 6 to 18), a client with no reading and no memory also waits
        // for the window.
        Assert.Equal(SpawnState.Window, SpawnResolver.Client(Rules(start: 6, end: 18), new ClientReading(), null, 100).State);
    }
}

public class WorldMemoryTests
{
    private static readonly SpawnRules Rules = new(SpawnOrigin.Placed, 600, 60, 1f, 20, 6, false);

    [Fact]
    public void ObservingRecordsSightingsInItsWindowAndDeathsOnce()
    {
        var memory = new WorldMemory();
        // Noon, outside the night window: an idle monster seen there is not counted as up.
        Assert.False(memory.Observe("Owl", Rules, new ClientReading { Spawned = true, Alive = true }, 1800));
        Assert.True(memory.Observe("Owl", Rules, new ClientReading { Spawned = true, Alive = true, Engaged = true }, 1800));
        // At 1802 it is spawned but no longer alive, so a death is seen and dated 1802.
        Assert.True(memory.Observe("Owl", Rules, new ClientReading { Spawned = true }, 1802));
        Assert.Equal((1802, StateSource.SeenDeath), (memory.Find("Owl").DeathAt, memory.Find("Owl").DeathSource));
        // Seeing the same death again returns false.
        Assert.False(memory.Observe("Owl", Rules, new ClientReading { Spawned = true }, 1900));
        // A reading with nothing spawned records nothing.
        Assert.False(memory.Observe("Bat", Rules, new ClientReading(), 1900));
        Assert.True(memory.Observe("Bat", Rules, new ClientReading { Spawned = true }, 1900));
        // A corpse found at 1900 is dated 60 s back, at 1840.
        Assert.Equal((1840, StateSource.SeenCorpse), (memory.Find("Bat").DeathAt, memory.Find("Bat").DeathSource));
        // A corpse found 10 s after the last sighting died after it, not a whole corpse time before.
        memory.Observe("Elk", Rules, new ClientReading { Spawned = true, Alive = true, Engaged = true }, 1800);
        memory.Observe("Elk", Rules, new ClientReading { Spawned = true }, 1810);
        Assert.True(memory.Find("Elk").KnowsDeath);
    }

    [Fact]
    public void NoticesAndRenewalsMoveDeathsByTheirRules()
    {
        var memory = new WorldMemory();
        // A renewal with no known death changes nothing.
        Assert.False(memory.Renewal("Ogre", Rules, 1000));
        Assert.True(memory.KillNotice("Ogre", Rules, 1000));
        // A second notice 50 s later does not move the death.
        Assert.False(memory.KillNotice("Ogre", Rules, 1050));
        Assert.True(memory.Renewal("Ogre", Rules, 1100));
        // The renewal at 1100 sets the death to 1100 − 600 − 60 = 440.
        Assert.Equal(440, memory.Find("Ogre").DeathAt);
        // A later renewal of the same death is ignored.
        Assert.False(memory.Renewal("Ogre", Rules, 1200));
    }

    [Fact]
    public void ParseReadsWhatSerializeWroteAndDropsWhatItCannotRead()
    {
        var memory = new WorldMemory();
        memory.KillNotice("Ogre", Rules, 100.25);
        var text = memory.Serialize() + "Bad\t1\tNoSuchSource\t\nShort\t1\n";
        var read = WorldMemory.Parse(text);
        // Serialize's Ogre line survives; the line with an unknown source and the short line are
        // dropped.
        Assert.Equal(1, read.Count);
        // Times round-trip exactly: 100.25 stays 100.25.
        Assert.Equal(100.25, read.Find("Ogre").DeathAt);
        Assert.Equal(StateSource.KillNotice, read.Find("Ogre").DeathSource);
        // With a different first line, even a well-formed entry is not read.
        Assert.Equal(0, WorldMemory.Parse("# another file\nOgre\t1\tKillNotice\t\n").Count);
    }
}

public class ClockAndTextTests
{
    [Fact]
    public void GameHoursAndWindowsWrapMidnight()
    {
        // 19800 s is 1800 s into a day, and 1800 / 150 gives hour 12.
        Assert.Equal(12, GameClock.Hour(3600 * 5 + 1800));
        Assert.True(GameClock.InWindow(0, 20, 6));
        Assert.False(GameClock.InWindow(1800, 20, 6));
        // Start and end both 0 mean always open, yet FirstOpen with 5 and 5 gives null.
        Assert.True(GameClock.InWindow(1800, 0, 0));
        // 4000 s is 400 s into the second day, and hour 20 starts 3000 s into a day, so 3600 +
        // 3000 = 6600.
        Assert.Equal(6600, GameClock.FirstOpen(4000, 20, 22));
        Assert.Null(GameClock.FirstOpen(1800, 5, 5));
    }

    [Fact]
    public void StateTextsSayTimesStatesAndFills()
    {
        // Countdowns round up: 0.2 s shows as 0:01.
        Assert.Equal("0:01", StateText.Countdown(0.2));
        Assert.Equal("1h 01m", StateText.Countdown(3601));
        // 5 s still shows as a whole minute.
        Assert.Equal("1 min", StateText.Minutes(5));
        Assert.Equal("2h 00m ago", StateText.Ago(7200));
        // An estimate 600 s ahead (700 − 100) shows as ~10:00.
        Assert.Equal("~10:00", StateText.Value(new TrackedState { State = SpawnState.Estimated, Estimate = true, At = 700 }, 100));
        // A window state without At shows as Never.
        Assert.Equal("Never", StateText.Value(new TrackedState { State = SpawnState.Window }, 100));
        // GuardsLeft −1 is shown as a word; a known count of 2 is shown as its number.
        Assert.Equal("Guards", StateText.Value(new TrackedState { State = SpawnState.Guards, GuardsLeft = -1 }, 100));
        Assert.Equal("2", StateText.Caption(new TrackedState { State = SpawnState.Guards, GuardsLeft = 2 }, 100));
        var rules = new SpawnRules(SpawnOrigin.Placed, 600, 60, 1f, 0, 0, false);
        // 300 s left (400 − 100) over 600 s gives 0.5.
        Assert.Equal(0.5f, StateText.Remaining(new TrackedState { State = SpawnState.Respawns, At = 400, LastRollFailed = true, ObservedAt = 1 }, rules, 100));
    }

    [Fact]
    public void LevelBandsFollowTheDifference()
    {
        // Bands by monster level minus player level: +11 skull, +5 red, +2 yellow, −1 white, −10
        // green, −11 gray.
        Assert.Equal(LevelBand.Skull, LevelBands.Of(51, 40));
        Assert.Equal(LevelBand.Red, LevelBands.Of(45, 40));
        Assert.Equal(LevelBand.Yellow, LevelBands.Of(42, 40));
        Assert.Equal(LevelBand.White, LevelBands.Of(39, 40));
        Assert.Equal(LevelBand.Green, LevelBands.Of(30, 40));
        Assert.Equal(LevelBand.Gray, LevelBands.Of(29, 40));
    }
}
