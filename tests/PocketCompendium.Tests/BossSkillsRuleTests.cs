/*
 * Checks the boss skills panel's pure rules with literal inputs and no running game: readout text,
 * where a row's name ends, skill order, which monsters are tracked or previewed, the combat window
 * and a skill's gate.
 */
using Il2Cpp;
using PocketCompendium.Features.BossSkills.Game;
using PocketCompendium.Features.BossSkills.Model;
using Xunit;
using Combat = PocketCompendium.Features.BossSkills.Game.Combat;

namespace PocketCompendium.Tests;

public class BossSkillsRuleTests
{
    [Fact]
    public void ReadoutsKeepFourColumnsAndMarkEstimates()
    {
        // Values under ten get a leading non-breaking space so every readout keeps four columns;
        // 12.06 rounds to 12.1.
        Assert.Equal("\u00A00.2s", Readout.Seconds(0.2));
        Assert.Equal("12.1s", Readout.Seconds(12.06));
        Assert.Equal("\u00A00.0s", Readout.Seconds(-3));
        // An approximate span gets a leading tilde; both ends are ten or more, so neither is
        // padded.
        Assert.Equal("~in 10.0-12.0s", Readout.Span(10, 12, approximate: true));
        Assert.Equal("≤ \u00A05.0s", Readout.UpTo(5));
    }

    [Fact]
    public void TheNameEndsLeftOfTheTimeAndOfTheCastCaptionWhileCasting()
    {
        // Not casting, 60 + 8 gives -68; casting adds the caption's 40 for -108.
        Assert.Equal(-68f, RowLayout.For(60f, 8f, 40f, false).NameRightOffset);
        var casting = RowLayout.For(60f, 8f, 40f, true);
        Assert.Equal((-108f, true), (casting.NameRightOffset, casting.ShowCastLabel));
    }

    /// <summary>
    /// Cooldowns 12, 30, 12, 5 give 1, 0, 2, 3: ties keep their input order.
    /// </summary>
    [Fact]
    public void SkillsSortLongestFirstAndTiesKeepTheirOrder() =>
        Assert.Equal([1, 0, 2, 3], SkillOrdering.ByCooldownDesc([12f, 30f, 12f, 5f]));

    [Fact]
    public void OnlyLivingTrackedTiersWithSkillsCountAndThePreviewNeedsNoFight()
    {
        Assert.True(RelevanceFilter.ShouldTrack(false, false, true, true, true, 1));
        Assert.False(RelevanceFilter.ShouldTrack(true, false, false, true, false, 1));
        Assert.False(RelevanceFilter.ShouldTrack(true, false, false, true, true, 0));
        Assert.False(RelevanceFilter.ShouldTrack(false, false, false, true, true, 1));
        Assert.True(RelevanceFilter.ShouldPreviewTarget(true, false, false, true, 1));
        Assert.False(RelevanceFilter.ShouldPreviewTarget(true, false, false, false, 1));
    }

    [Fact]
    public void ThePlayerIsInCombatForThreeSecondsAfterItsOrItsPetsLastAction()
    {
        var player = new Player { lastCombatTime = 10 };
        Assert.True(Combat.InCombat(player, 12.9));
        // The window lasts three seconds and excludes its end: 10 + 3 = 13 is already out of
        // combat.
        Assert.False(Combat.InCombat(player, 13));
        player.NetworkactivePet = new Pet { lastCombatTime = 12 };
        Assert.True(Combat.InCombat(player, 14));
    }

    [Fact]
    public void TheGateFollowsTheCastTheStunTheCooldownAndAnotherCast()
    {
        Assert.Equal(GateStatus.Casting, Gates.For(12, 40, 0, 0, 2, 10, GateProvenance.Exact).Status);
        Assert.Equal(GateStatus.Cooling, Gates.For(0, 40, 30, 0, 2, 10, GateProvenance.Exact).Status);
        // Estimated provenance puts a tilde in front of the upper bound.
        var locked = Gates.For(0, 20, 30, 0, 2, 10, GateProvenance.Estimated);
        Assert.Equal("~≤ 20.0s", Gates.Text(locked, 10));
        var window = Gates.For(0, 5, 0, 12, 1.5, 10, GateProvenance.Exact);
        Assert.Equal("in \u00A02.0-\u00A03.5s", Gates.Text(window, 10));
        Assert.Equal("Ready", Gates.Text(Gates.For(0, 5, 0, 0, 2, 10, GateProvenance.Exact), 10));
    }
}
