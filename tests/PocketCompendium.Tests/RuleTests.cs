/*
 * Holds rule tests for settings ranges and stored choices, which run the game since they write the
 * preferences file, the problem report's shortening and path removal, and panel clamping to the
 * canvas.
 */
using MelonLoader;
using PocketCompendium.Core.Feedback;
using PocketCompendium.Core.Settings;
using PocketCompendium.Core.Ui;
using Xunit;

namespace PocketCompendium.Tests;

public class SettingsRuleTests : ModRun
{
    private enum Size { Small, Large }

    [Fact]
    public void ARangeKeepsItsBoundsInOrderAndWithinLimits()
    {
        var range = new SettingsPage("Rules", "Rules").Range("Levels", 2, 6, 1, 10, "Levels", null, () => true);
        // From can't pass To, so 8 becomes 6; To can't fall below From nor rise past the limit 10.
        range.From = 8;
        Assert.Equal(6, range.From);
        range.To = 0;
        Assert.Equal(6, range.To);
        range.To = 40;
        Assert.Equal(10, range.To);
    }

    [Fact]
    public void SettingsAreStoredByKeyAndAnUnreadableChoiceReadsAsItsDefault()
    {
        var page = new SettingsPage("Rules", "Rules");
        page.Range("Levels", 2, 6, 1, 10, "Levels", null, () => true).To = 9;
        page.Choice("Size", Size.Large, "Size", null, (Size.Small, "Small"), (Size.Large, "Large")).Value = Size.Small;
        var text = File.ReadAllText(Path.Combine("UserData", "MelonPreferences.cfg"));
        Assert.Contains("LevelsTo = 9", text);
        Assert.Contains("Size = \"Small\"", text);

        // An unknown name stored under the choice's key reads back as the default Large on a fresh
        // page.
        page.Stored("Size", "Huge").Value = "Huge";
        Assert.Equal(Size.Large, new SettingsPage("Rules", "Rules").Choice("Size", Size.Large, "Size", null,
            (Size.Small, "Small"), (Size.Large, "Large")).Value);
    }
}

public class ProblemReportTests
{
    private static SetupFacts Facts(string error) => new()
    {
        ModVersion = "1.0.0", Build = "abcdef0", GameVersion = "1.0", System = "Windows 10", Language = "English",
        Stopped = { ("Boss list", error) },
    };

    [Fact]
    public void ALongErrorIsShortenedUntilTheLinkFits()
    {
        // 9000 characters overflow the link, so the error is cut to 102 of them and a shortened
        // mark, while Details keeps it whole.
        var link = ProblemReport.Link(Facts("System.Exception: " + new string('x', 9000) + "\n   at Somewhere()"));
        Assert.True(link.Length <= ProblemReport.MaxLinkLength);
        Assert.Contains(Uri.EscapeDataString(new string('x', 102) + " (shortened)"), link);
        Assert.Contains("System.Exception: " + new string('x', 9000), ProblemReport.Details(Facts("System.Exception: " + new string('x', 9000))));
    }

    [Fact]
    public void ErrorsLoseTheirFoldersButKeepAddresses()
    {
        // Folders go, file names and a slashed web address stay.
        Assert.Equal("at Tracker.cs:line 4", ProblemReport.Impersonal(@"at C:\Users\ann\Mods\Tracker.cs:line 4"));
        Assert.Equal("in Latest.log", ProblemReport.Impersonal("in /home/ann/game/MelonLoader/Latest.log"));
        Assert.Equal("see example.com/a/b", ProblemReport.Impersonal("see example.com/a/b"));
    }
}

public class PanelPlacementTests
{
    [Fact]
    public void APanelStaysOnTheCanvas()
    {
        // A 1920 by 1080 canvas, margin 4, a 300 by 200 panel with 40 kept above the bottom edge.
        Assert.Equal(-956f, PanelPlacement.KeepVisible(-2000f, 0f, 1920f, 1080f, 300f, 200f, 40f, 4f).X);
        Assert.Equal(656f, PanelPlacement.KeepVisible(2000f, 0f, 1920f, 1080f, 300f, 200f, 40f, 4f).X);
        // Y is the top edge: 540 - 4 = 536 at the top, -540 + 40 + 4 = -496 at the bottom.
        Assert.Equal(536f, PanelPlacement.KeepVisible(0f, 900f, 1920f, 1080f, 300f, 200f, 40f, 4f).Y);
        Assert.Equal(-496f, PanelPlacement.KeepVisible(0f, -900f, 1920f, 1080f, 300f, 200f, 40f, 4f).Y);
    }

    [Fact]
    public void AWidePanelIsPinnedLeftAndAShortCanvasKeepsTheTop()
    {
        Assert.Equal(-956f, PanelPlacement.KeepVisible(0f, 0f, 1920f, 1080f, 3000f, 200f, 40f, 4f).X);
        // On a 20-high canvas the top wins: 10 - 4 = 6, though 40 can't be kept above the bottom.
        Assert.Equal(6f, PanelPlacement.KeepVisible(0f, 0f, 1920f, 20f, 300f, 200f, 40f, 4f).Y);
    }
}
