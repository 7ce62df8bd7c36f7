/*
 * Checks the text protocol for shared tracked states. A message starts with a header line of a
 * kind and a version separated by a tab. A state message then carries one tab-separated line per
 * monster, written in pages and read back as shared states.
 */
using PocketCompendium.Core.Tracking;
using PocketCompendium.Features.Sharing;
using Xunit;

namespace PocketCompendium.Tests;

public class SharingProtocolTests
{
    [Fact]
    public void KindReadsTheHeaderAndItsVersion()
    {
        Assert.Equal((MessageKind.Hello, 1), (SharingProtocol.Kind(SharingProtocol.Hello(), out var version), version));
        // Only the first line is the header, so the text after the newline does not change the
        // kind.
        Assert.Equal(MessageKind.Subscribe, SharingProtocol.Kind("subscribe\t7\nextra", out version));
        Assert.Equal(7, version);
        Assert.Equal(MessageKind.Unknown, SharingProtocol.Kind("hello", out _));
        Assert.Equal(MessageKind.Unknown, SharingProtocol.Kind("bye\t1", out _));
        // A version that is not a number makes the whole header Unknown and leaves the version at
        // 0.
        Assert.Equal(MessageKind.Unknown, SharingProtocol.Kind("hello\tone", out version));
        Assert.Equal(0, version);
    }

    [Fact]
    public void StatesGoOutInPagesAndComeBackAsSharedDroppingMalformedEntries()
    {
        var states = Enumerable.Range(0, 70).Select(i => new KeyValuePair<string, TrackedState>("M" + i, new TrackedState
        {
            State = SpawnState.Chance, At = 12.34, Estimate = true, LastRollFailed = true, GuardsLeft = -1,
        })).ToList();
        var first = SharingProtocol.State(states, 0, SharingProtocol.EntriesPerMessage);
        // 65 lines are the header and 64 entries, so a page taken from index 0 of 70 states stops
        // after 64 of them.
        Assert.Equal(65, first.Split('\n').Length);
        // At 12.34 is written with one decimal, as 12.3.
        Assert.Equal("M0\t5\t12.3\t\t-1\t0\t3", first.Split('\n')[1]);
        var read = new Dictionary<string, TrackedState>();
        // From index 64 only M64 to M69 remain. The three lines added after them are dropped,
        // leaving 6: state 99, too few fields, and a non-number.
        SharingProtocol.ReadStates(SharingProtocol.State(states, 64, 64) + "\nBad\t99\t\t\t0\t0\t0\nShort\t1\nNaN\t1\t\t\tx\t0\t0", read);
        Assert.Equal(6, read.Count);
        var state = read["M64"];
        Assert.Equal((SpawnState.Chance, 12.3, (double?)null, true, true, false, StateSource.Shared),
            (state.State, state.At, state.ObservedAt, state.Estimate, state.LastRollFailed, state.WaitsForEntry, state.Source));
    }

    [Fact]
    public void SameComparesWhatWouldBeSent()
    {
        var state = new TrackedState { State = SpawnState.Respawns, At = 100.01, GuardsLeft = -1 };
        // 100.01 and 100.04 both go out as 100.0, and Source is not compared, so they count as the
        // same. 100.1 does not.
        Assert.True(SharingProtocol.Same(state, state with { At = 100.04, Source = StateSource.Host }));
        Assert.False(SharingProtocol.Same(state, state with { At = 100.1 }));
        Assert.False(SharingProtocol.Same(state, state with { Estimate = true }));
        Assert.False(SharingProtocol.Same(state, state with { GuardsTotal = 2 }));
    }
}
