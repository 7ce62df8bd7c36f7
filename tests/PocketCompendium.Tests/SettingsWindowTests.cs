/*
 * Drives the mod's settings window with simulated keys and clicks: the F8 hotkey, navigation, rows
 * that change settings, page reset, closing, dragging and a setting kept across a restart. Control
 * is passed to Click with a row's label to press the row's control instead of the label. A second
 * class checks scrolling and that a switch scrolled under the title bar is not pressed.
 */
using Il2Cpp;
using PocketCompendium.Core.Ui;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Example.Host;

namespace PocketCompendium.Tests;

public class SettingsWindowTests : ModRun
{
    // The row's control sits 185 units in from the page's edge, 165 right of where its label starts.
    private const float Control = 182f;

    [Fact]
    public void TheHotkeyOpensAndClosesTheWindowButNotWhileTyping()
    {
        Assert.DoesNotContain("Settings", Shown());
        Press(Key.F8);
        Assert.Contains("Settings", Shown());
        Press(Key.F8);
        Assert.DoesNotContain("Settings", Shown());

        // While the game reports text input, F8 does nothing.
        UIUtils.inputActive = true;
        Press(Key.F8);
        UIUtils.inputActive = false;
        Assert.DoesNotContain("Settings", Shown());
    }

    [Fact]
    public void TheNavListsTheFeaturesLayoutAndAboutAndAClickShowsThePage()
    {
        Press(Key.F8);
        Assert.Contains("Custom levels", Shown());
        Click("Bestiary pages");
        Assert.Contains("Drop chances", Shown());
        Click("Layout");
        Assert.Contains("Lock all panels", Shown());
        Click("About");
        Assert.Contains("Report a problem", Shown());
        Assert.DoesNotContain("Lock all panels", Shown());
        Assert.DoesNotContain("Reset this page", Shown());
    }

    [Fact]
    public void RowsChangeTheirSettingsAndResetThisPageRestoresThem()
    {
        // A locked panel on a page of its own gives the reset something to undo.
        var panel = new PanelHost(new Core.Settings.SettingsPage("Test", "Test"), "Panel", PanelResize.Reflow,
            Vector2.zero, new Vector2(200f, 100f), Vector2.one, new Vector2(400f, 400f)) { Locked = true };
        Press(Key.F8);
        Click("Layout");

        Click("Lock all panels", Control);
        Assert.True(PanelHost.LockAll());
        // Picks F9 as the hotkey; the Reset row then unlocks the panel.
        Click("F9");
        Click("Reset", 10f);
        Assert.False(panel.Locked);

        // F8 no longer closes the window; F9, the new hotkey, does.
        Press(Key.F8);
        Assert.Contains("Settings", Shown());
        Press(Key.F9);
        Assert.DoesNotContain("Settings", Shown());

        Press(Key.F9);
        // Reset this page restores the default: nothing locked and F8 as the hotkey, which closes
        // the window again.
        Click("Reset this page");
        Assert.False(PanelHost.LockAll());
        Press(Key.F8);
        Assert.DoesNotContain("Settings", Shown());
    }

    [Fact]
    public void DoneAndTheCloseButtonCloseTheWindow()
    {
        Press(Key.F8);
        Click("Done");
        Assert.DoesNotContain("Settings", Shown());

        Press(Key.F8);
        // The close button is the only icon button under the windows root.
        var close = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Image>().Single(i => i.name == "iconButton" && i.transform.root.name == "PC_Windows");
        var corners = new Vector3[4];
        close.rectTransform.GetWorldCorners(corners);
        ClickAt(((Vector2)corners[0] + (Vector2)corners[2]) / 2f);
        Assert.DoesNotContain("Settings", Shown());
    }

    [Fact]
    public void TheTitleBarDragsTheWindow()
    {
        Press(Key.F8);
        var before = Corners(Text("Pocket Compendium")).Low;
        // A drag of 100 right and 50 down moves the title by exactly that.
        Drag(before + new Vector2(5f, 5f), before + new Vector2(105f, -45f));
        Assert.Equal(before + new Vector2(100f, -50f), Corners(Text("Pocket Compendium")).Low);
    }

    [Fact]
    public void ASettingChangedInOneRunIsReadInTheNext()
    {
        Press(Key.F8);
        Click("Layout");
        // The F10 hotkey and lock all both survive the restart.
        Click("F10");
        Click("Lock all panels", Control);
        Restart();

        Assert.True(PanelHost.LockAll());
        Press(Key.F10);
        Assert.Contains("Settings", Shown());
        Assert.Contains("LockAll = true", File.ReadAllText(Path.Combine("UserData", "MelonPreferences.cfg")));
    }
}

public class SettingsWindowScrollTests : ModRun
{
    [Fact]
    public void ThePageScrollsAndASwitchScrolledUnderTheTitleBarIsNotClicked()
    {
        Press(Key.F8);
        var title = Corners(Text("Custom levels")).Low.y;
        Mouse.current.position.Set(new Vector2(Screen.width / 2f, Screen.height / 2f));
        // One notch down scrolls the page, moving its text 40 units up.
        Mouse.current.scroll.Set(new Vector2(0f, -1f));
        Frames(1);
        Assert.Equal(title + 40f, Corners(Text("Custom levels")).Low.y, 1);
        // The feature's switch now lies under the title bar: a press there is the bar's.
        ClickHeaderSwitch();
        // The boss list panel still exists, so the feature was not switched off.
        Assert.Contains("PC_BossListPanel", UnityEngine.Object.FindObjectsOfType<UnityEngine.RectTransform>().Select(r => r.name));
    }
}
