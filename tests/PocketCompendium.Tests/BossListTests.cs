/*
 * Drives the boss list overlay on the Old Mill that Mill() builds, with a Lich placed in another
 * zone, and reads the panel back as its texts from top to bottom. Settings change through Setting,
 * which opens the F8 page, scrolls until the row is in view and clicks the option nearest that
 * row. The tests check states and texts, the compact style, filters, sorting, clicks and hover,
 * the header buttons, dragging and resizing saved to the preferences file, and the empty and
 * estimate texts. The second class adds twelve imps so that the panel overflows and scrolls.
 */
using Il2Cpp;
using PocketCompendium.Core.Tracking;
using PocketCompendium.Core.Ui;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Example;
using MelonLoader;
using static Example.Host;

namespace PocketCompendium.Tests;

/// <summary>The boss list on the Old Mill, with the player in it.</summary>
public class BossListTests : ModRun
{
    private readonly Monster _ogre, _wolf, _owl;

    public BossListTests()
    {
        (_ogre, _wolf, _owl) = Mill();
        Lich();
        // The tracker refreshes twice a second.
        Frames(40);
    }

    /// <summary>
    /// Sorts by top edge, highest first, because screen y grows upward; non-breaking spaces become
    /// plain ones so that checks such as "10 yd" match.
    /// </summary>
    private static List<string> Panel() => Host.Texts()
        .Where(t => t.transform.IsChildOf(Overlay.Panels)).OrderByDescending(t => Host.Corners(t).High.y)
        .Select(t => t.VisibleText.Replace('\u00A0', ' ')).ToList();

    /// <summary>Picks an option on the feature's page, scrolling the page with the wheel until its row shows.</summary>
    private static void Setting(string label, string option)
    {
        Press(Key.F8);
        Click("Boss list");
        // A row whose bottom lies below 20 px above the Done button's top is treated as hidden
        // behind the footer.
        var footer = Host.Corners(Host.Text("Done")).High.y + 20f;
        Mouse.current.position.Set(new Vector2(Screen.width / 2f, Screen.height / 2f));
        // At most 20 notches; the loop stops as soon as the label's bottom is at or above the
        // footer line.
        for (var notches = 0; notches < 20 && Host.Corners(Host.Text(label)).Low.y < footer; notches++)
        {
            Mouse.current.scroll.Set(new Vector2(0f, -1f));
            Frames(1);
        }
        var row = Host.Corners(Host.Text(label)).Low.y;
        // Several rows can offer the same word, such as "Show", so the option nearest the label's
        // row is taken.
        var choice = Host.Texts().Where(t => t.VisibleText == option)
            .OrderBy(t => Mathf.Abs(Host.Corners(t).Low.y - row)).First();
        ClickAt((Host.Corners(choice).Low + Host.Corners(choice).High) / 2f);
        // F8 again closes the page, and two frames let the panel apply the change.
        Press(Key.F8);
        Frames(2);
    }

    [Fact]
    public void ThePanelListsTheZonesMonstersWithTheirStatesAndHidesOutsideTheWorld()
    {
        var panel = Panel();
        Assert.Equal("THE OLD MILL", panel[2]);
        Assert.Contains("???", panel);
        Assert.Contains("Up", panel);
        Assert.Contains("10 yd", panel);
        Assert.Contains(panel, text => text.StartsWith("Lv 30") && text.EndsWith("20:00 to 06:00"));
        Assert.Contains(panel, text => text.StartsWith("~10:") || text.StartsWith("10:"));
        // The Lich is in Sunken Crypt, so it stays off this zone's panel until Zones is set to All
        // zones.
        Assert.DoesNotContain("Lich", panel);

        // A kill reveals the Ogre's name and an aggro entry puts it in combat; 40 frames cover the
        // tracker's refresh.
        Player.localPlayer.bossesKilled["Ogre"] = 1;
        _ogre.aggroList.Add(Player.localPlayer);
        Frames(40);
        Assert.Contains("Ogre", Panel());
        Assert.Contains("In combat", Panel());
        // A monster that is up has its portrait in full colour, not greyed.
        Assert.Equal(Color.white, Host.Text("Ogre").transform.parent.Find("portrait/image").GetComponent<UnityEngine.UI.Image>().color);

        // Leaving the world for the menu scene must empty the panel.
        Loader.UnloadScene(1, "World");
        Loader.LoadScene(0, "Menu");
        Frames(2);
        Assert.Empty(Panel());
    }

    [Fact]
    public void CompactStyleShowsTilesWithCaptionsAndTheHeaderOnHover()
    {
        Setting("Style", "Compact");
        Player.localPlayer.bossesKilled["Ogre"] = 1;
        Frames(40);
        // In compact style the header stays hidden until the pointer is over the panel.
        Assert.DoesNotContain("Bosses", Panel());
        Assert.Contains("Up", Panel());
        var tile = Host.Texts().First(t => t.VisibleText == "Up" && t.transform.IsChildOf(Overlay.Panels));
        Assert.Equal(Color.white, tile.transform.parent.Find("image").GetComponent<UnityEngine.UI.Image>().color);
        Mouse.current.position.Set((Host.Corners(tile).Low + Host.Corners(tile).High) / 2f);
        Frames(2);
        Assert.Contains("Bosses", Panel());
    }

    [Fact]
    public void FiltersHideWhatTheySayAndWatchedMonstersStay()
    {
        Setting("Undiscovered", "Hide");
        Assert.Contains("3 more not in your Bestiary yet", Panel());
        // A watched monster stays shown, so the hidden count drops from 3 to 2.
        Watchlist.Current.Toggle("Wolf");
        Frames(2);
        Assert.Contains("2 more not in your Bestiary yet", Panel());

        Setting("Undiscovered", "Show");
        Setting("Levels", "Near my level");
        Assert.Contains("1 more than 10 levels above you", Panel());
        Setting("Zones", "All zones");
        Assert.Contains("SUNKEN CRYPT", Panel());
        Assert.Contains("Lich", Panel());
    }

    [Fact]
    public void SortingOrdersTheRows()
    {
        Setting("Undiscovered", "Show");
        Setting("Sort by", "Level");
        var panel = Panel();
        // Level orders Wolf, Ogre, Owl, while Distance puts the Ogre first.
        Assert.True(panel.IndexOf("Wolf") < panel.IndexOf("Ogre") && panel.IndexOf("Ogre") < panel.IndexOf("Owl"));
        Setting("Sort by", "Distance");
        panel = Panel();
        Assert.True(panel.IndexOf("Ogre") < panel.IndexOf("Wolf") && panel.IndexOf("Wolf") < panel.IndexOf("Owl"));
    }

    [Fact]
    public void AClickWatchesAShiftClickOpensTheBestiaryAndTheHoverShowsTheTooltip()
    {
        Setting("Undiscovered", "Show");
        var ogre = Host.Texts().First(t => t.VisibleText == "Ogre");
        var middle = (Host.Corners(ogre).Low + Host.Corners(ogre).High) / 2f;
        Mouse.current.position.Set(middle);
        Frames(2);
        Assert.StartsWith("<b><color=#", Tooltip);
        Assert.Contains("Click to watch.", Tooltip);
        // A plain click watches. The Shift-click below opens the page and leaves the watch as it
        // was.
        ClickAt(middle);
        Assert.True(Watchlist.Current.Contains("Ogre"));

        Keyboard.current.leftShiftKey.Press();
        ClickAt(middle);
        Keyboard.current.leftShiftKey.Release();
        Assert.Equal(_ogre, UIBestiaryDetail.singleton.monster);
        Assert.True(UIJournal.singleton.panel.activeSelf);
        Assert.True(Watchlist.Current.Contains("Ogre"));
        // The page's Watch button follows the watchlist both ways.
        Frames(2);
        Assert.Contains("Watching", Shown());
        Click("Watching");
        Frames(1);
        Assert.False(Watchlist.Current.Contains("Ogre"));
    }

    [Fact]
    public void TheHeaderButtonsLockRestyleAndOpenTheSettings()
    {
        // The three header buttons taken from left to right are settings, style and lock.
        var buttons = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Image>()
            .Where(i => i.name == "iconButton" && i.transform.IsChildOf(Overlay.Panels))
            .OrderBy(i => i.rectTransform.position.x).ToList();
        var (settings, style, lockButton) = (Middle(buttons[0]), Middle(buttons[1]), Middle(buttons[2]));
        ClickAt(settings);
        Assert.Contains("Custom levels", Shown());
        Press(Key.F8);
        ClickAt(lockButton);
        Assert.Contains("PanelLocked = true", File.ReadAllText(Path.Combine("UserData", "MelonPreferences.cfg")));
        // With LockAll forced to true, clicking lock shows the "Lock all panels" option instead.
        PanelHost.LockAll = () => true;
        ClickAt(lockButton);
        Assert.Contains("Lock all panels", Shown());
        Press(Key.F8);
        ClickAt(style);
        Assert.DoesNotContain("THE OLD MILL", Panel());
    }

    private static Vector2 Middle(UnityEngine.UI.Image image)
    {
        var corners = new Vector3[4];
        image.rectTransform.GetWorldCorners(corners);
        return ((Vector2)corners[0] + (Vector2)corners[2]) / 2f;
    }

    [Fact]
    public void ThePanelDragsByItsHeaderAndKeepsItsPlaceAcrossARestart()
    {
        var title = Host.Text("Bosses");
        var before = Host.Corners(title).Low;
        // The drag starts 60 px right of and 5 px above the title's lower-left corner and moves by
        // (160 - 60, -95 - 5) = (100, -100); the title must move by the same amount.
        Drag(before + new Vector2(60f, 5f), before + new Vector2(160f, -95f));
        Frames(1);
        Assert.Equal(before + new Vector2(100f, -100f), Host.Corners(Host.Text("Bosses")).Low);

        Restart();
        Mill();
        Frames(40);
        // The position comes back after Restart, so it must have been saved.
        Assert.Equal(before + new Vector2(100f, -100f), Host.Corners(Host.Text("Bosses")).Low);
    }

    [Fact]
    public void NoMonstersGivesTheEmptyTextAndAnEstimateTheFooter()
    {
        // Joining a server and setting a network time offset is what brings up the estimate footer
        // checked below.
        Join("127.0.0.1:7777");
        ((NetworkManagerMMO)Il2CppMirror.NetworkManager.singleton).offsetNetworkTime = 5;
        Frames(40);
        Assert.Contains(Panel(), text => text.StartsWith("~ marks an estimate."));
        // With all three gone from the game's boss list and a restart, nothing is left to list.
        foreach (var monster in new[] { _ogre, _wolf, _owl }) GameManager.singleton.elitesBosses.Remove(monster);
        Restart();
        Frames(40);
        Assert.Contains("No bosses, elites or fabled monsters here.", Panel());
    }
}

public class BossListPanelTests : ModRun
{
    public BossListPanelTests()
    {
        Mill();
        // Twelve imps set on a diagonal from (0,0) to (11,11) make the list taller than the panel.
        for (var i = 0; i < 12; i++) Boss("Imp " + i, Zone("The Old Mill"), new Vector2(i, i));
        Frames(40);
    }

    [Fact]
    public void TheGripResizesThePanelAndTheWheelScrollsIt()
    {
        var rows = Host.Texts().Where(t => t.VisibleText == "THE OLD MILL").ToList();
        var header = Host.Corners(rows[0]).High;
        Mouse.current.position.Set(header + new Vector2(0f, -100f));
        Mouse.current.scroll.Set(new Vector2(0f, -1f));
        Frames(2);
        // One notch down scrolls the rows up by 46 px.
        Assert.Equal(header.y + 46f, Host.Corners(rows[0]).High.y, 1);

        var grip = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Image>().Single(i => i.name == "grip");
        var corners = new Vector3[4];
        grip.rectTransform.GetWorldCorners(corners);
        var at = ((Vector2)corners[0] + (Vector2)corners[2]) / 2f;
        Mouse.current.position.Set(at);
        Frames(1);
        Drag(at, at + new Vector2(50f, 0f));
        Frames(1);
        // A 50 px drag on the grip is saved as PanelWidth 354.
        Assert.Contains("PanelWidth = 354", File.ReadAllText(Path.Combine("UserData", "MelonPreferences.cfg")));
    }
}
