/*
 * Drives the boss skills panel in a running game against the Lich spawned in the constructor,
 * reading the panel as text in on-screen order, so a skill's readout follows its name. Fight puts
 * the player in combat, points the Lich at them, has it cast and waits for the panel. The tests
 * cover countdowns, previews, hiding rules, header buttons and the layout kept across a restart.
 */
using Example;
using Il2Cpp;
using Il2CppMirror;
using MelonLoader;
using PocketCompendium.Core.Ui;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Example.Host;

namespace PocketCompendium.Tests;

/// <summary>The boss skills panel, with the player fighting the Lich (Frost Nova: 2 s cast, 30 s cooldown; Soul Drain: 1 s, 12 s).</summary>
public class BossSkillsTests : ModRun
{
    private readonly Monster _lich;

    public BossSkillsTests()
    {
        _lich = Lich();
        Frames(20);
    }

    /// <summary>
    /// Only texts under the panels layer and right of x 900 count, leaving out text shown
    /// elsewhere; padding spaces become plain spaces.
    /// </summary>
    private static List<string> Panel() => Host.Texts()
        .Where(t => t.transform.IsChildOf(Overlay.Panels) && t.transform.root == Overlay.Panels && t.rectTransform.position.x > 900)
        .OrderByDescending(t => Host.Corners(t).High.y).ThenBy(t => Host.Corners(t).Low.x)
        .Select(t => t.VisibleText.Replace('\u00A0', ' ')).ToList();

    // The header's buttons count from its right edge: lock, compact, settings, "fighting only".
    private static Vector2 Button(int slot) => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Image>()
        .Where(i => i.name == "iconButton" && i.rectTransform.position.x > 900 && i.transform.IsChildOf(Overlay.Panels))
        .OrderByDescending(i => i.rectTransform.position.x).ElementAt(slot).rectTransform.position;

    // The player hits the Lich, and the Lich answers with a skill.
    private void Fight(int skill)
    {
        // A last combat time of now keeps the player in combat for three seconds, per the combat
        // rule.
        Player.localPlayer.lastCombatTime = NetworkTime.localTime;
        _lich.target = Player.localPlayer;
        Cast(_lich, skill);
        Frames(15);
    }

    [Fact]
    public void FightingTheLichShowsItsSkillsLongestCooldownFirstCountingDown()
    {
        Assert.DoesNotContain("Frost Nova", Panel());
        Fight(1);
        var panel = Panel();
        Assert.Contains("Lich", panel);
        Assert.True(panel.IndexOf("Frost Nova") < panel.IndexOf("Soul Drain"));
        Assert.DoesNotContain("Dread Aura", panel);
        Assert.Contains("Casting", panel.Select(text => text.Trim()));
        // Soul Drain waits for the Frost Nova's cast: ready from its end to one cast later.
        Assert.Contains(panel, text => text.StartsWith("in ") && text.EndsWith("s"));

        // Past the 2 s cast, Soul Drain is Ready and Frost Nova's 30 s cooldown reads 29.0 to
        // 29.5.
        Frames(150);
        panel = Panel();
        Assert.DoesNotContain("Casting", panel.Select(text => text.Trim()));
        Assert.Equal("Ready", panel[panel.IndexOf("Soul Drain") + 1]);
        var cooling = panel[panel.IndexOf("Frost Nova") + 1];
        Assert.InRange(double.Parse(cooling.TrimEnd('s'), System.Globalization.CultureInfo.InvariantCulture), 29.0, 29.5);
        Frames(6);
        Assert.NotEqual(cooling, Panel()[panel.IndexOf("Frost Nova") + 1]);

        // A 5 s stun turns the readout into an upper bound, and two frames may already bring it to
        // 4.9.
        _lich.stunTimeEnd = NetworkTime.localTime + 5;
        Frames(2);
        Assert.Contains(Panel(), text => text.StartsWith("≤  5.0s") || text.StartsWith("≤  4.9s"));
    }

    [Fact]
    public void TheTargetIsPreviewedBeforeTheFirstHitAndHiddenTiersNeverShow()
    {
        // A second Lich that nobody fights.
        Lich();
        Player.localPlayer.target = _lich;
        Frames(15);
        Assert.Equal(["Skills", "Lich"], Panel());
        Player.localPlayer.target = null;
        Frames(15);
        Assert.Equal(["Skills"], Panel());
        // Turning fighting-only off shows both Liches without a fight; a second click restores the
        // filter.
        ClickAt(Button(3));
        Assert.Equal(2, Panel().Count(text => text == "Lich"));
        ClickAt(Button(3));
        Assert.Equal(["Skills"], Panel());

        // Unticking the Bosses tier hides the Lich even in a fight, leaving no panel at all, not
        // even its title.
        Press(Key.F8);
        Click("Boss skills");
        ClickSetting("Bosses");
        Press(Key.F8);
        Fight(1);
        Assert.Empty(Panel());
    }

    [Fact]
    public void ThePanelHidesWithNoEnemiesOutsideTheWorldAndWithoutTheGamesNetworkManager()
    {
        Fight(1);
        Assert.Contains("Lich", Panel());
        Kill(_lich, NetworkTime.localTime);
        Frames(15);
        Assert.Empty(Panel());

        Restart();
        Loader.UnloadScene(1, "World");
        Frames(15);
        Assert.Empty(Panel());

        Restart();
        // Swapping in a plain network manager hides the panel, and the log holds exactly one line
        // about it, not one per frame.
        UnityEngine.Object.Destroy(Il2CppMirror.NetworkManager.singleton.gameObject);
        new GameObject("PlainManager").AddComponent<NetworkManager>();
        Frames(15);
        Assert.Empty(Panel());
        var log = File.ReadAllText(Path.Combine("MelonLoader", "Latest.log"));
        Assert.Single(log.Split('\n'), line => line.Contains("is not a NetworkManagerMMO"));
    }

    [Fact]
    public void CompactRowsTheButtonsAndThePlaceAreKeptAcrossARestart()
    {
        Fight(1);
        // Compact rows raise Soul Drain's lower edge, and the setting is both saved to the file
        // and listed in the settings page.
        var rowsBefore = Host.Corners(Host.Text("Soul Drain")).Low.y;
        ClickAt(Button(1));
        Assert.Contains("Compact = true", File.ReadAllText(Path.Combine("UserData", "MelonPreferences.cfg")));
        Assert.True(Host.Corners(Host.Text("Soul Drain")).Low.y > rowsBefore);
        ClickAt(Button(2));
        Assert.Contains("Compact rows", Shown());
        Press(Key.F8);

        var title = Host.Corners(Host.Text("Skills")).Low;
        // Drags the title 100 left, then hovers the only grip right of x 700 for a frame and drags
        // it 60 right to scale the panel.
        Drag(title + new Vector2(2f, 5f), title + new Vector2(-98f, 5f));
        var grip = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Image>().Single(i => i.name == "grip" && i.rectTransform.position.x > 700);
        Mouse.current.position.Set(grip.rectTransform.position);
        Frames(1);
        Drag(grip.rectTransform.position, (Vector2)grip.rectTransform.position + new Vector2(60f, 0f));
        ClickAt(Button(0));
        var moved = Host.Corners(Host.Text("Skills")).Low;
        // Moved 100 to the left, and scaled up from its top left corner.
        Assert.InRange(moved.x, title.x - 100f, title.x - 90f);
        var config = File.ReadAllText(Path.Combine("UserData", "MelonPreferences.cfg")).Split("[PocketCompendium_BossSkills]")[1].Split('[')[0];
        Assert.Contains("PanelLocked = true", config);
        Assert.DoesNotContain("PanelScale = 1\n", config);

        Restart();
        Lich();
        Fight(1);
        // After a restart the title's corner is exactly where the move and resize left it.
        Assert.Equal(moved, Host.Corners(Host.Text("Skills")).Low);
    }
}
