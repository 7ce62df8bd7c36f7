/*
 * Drives the bestiary page features on a running mod and reads the result back from the game's
 * bestiary detail window and the shown texts. The first class covers what a boss page shows, drop
 * chances and fatecharm marks, shrinking the loot grid, recovering from a page that fails, and the
 * feature switch. The second class covers the skills window, wheel scrolling, Alt-click on
 * monsters in the world and gamepad moves. Each test builds a Lich with Lich() after ModRun has
 * started the game, opens its page with Example.Host.Open and reaches settings through F8 and a
 * page name.
 */
using Il2Cpp;
using PocketCompendium.Core.Feedback;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Example.Host;
using System.Linq;

namespace PocketCompendium.Tests;

/// <summary>The bestiary pages, on a dungeon boss that the player has not killed yet.</summary>
public class BestiaryPagesTests : ModRun
{
    // Built after the game has started, in the constructor's body.
    private readonly Monster _lich;

    public BestiaryPagesTests() => _lich = Lich();

    /// <summary>
    /// The fatecharm item of zones[1]; a test arms it by putting it in the main inventory.
    /// </summary>
    private static ScriptableItem Charm => ZoneInfo.zones[1].fatecharm;

    /// <summary>
    /// A null monster falls back to this test's Lich.
    /// </summary>
    private void Open(Monster monster = null) => Example.Host.Open(monster ?? _lich);

    /// <summary>
    /// Searches the whole UI root for an active PC_Chance label under the loot cell named "Loot"
    /// plus the slot. It gives null when that cell has no chance label, as happens once the feature
    /// is off, and throws if more than one label matches.
    /// </summary>
    private static string Chance(int slot) =>
        UIBestiaryDetail.singleton.transform.root.GetComponentsInChildren<Il2CppTMPro.TextMeshProUGUI>(false)
            .Where(t => t.name == "PC_Chance" && t.transform.parent.name == "Loot" + slot).Select(t => t.text).SingleOrDefault();

    [Fact]
    public void AnUndiscoveredMonstersPageShowsInFullUnlessSwitchedOff()
    {
        Open();
        Assert.Equal(("Lich", "Level 20", "Sunken Crypt", "5000", "It was a king once."),
            (Text(UIBestiaryDetail.singleton.nameBoss), Text(UIBestiaryDetail.singleton.levelBoss),
             Text(UIBestiaryDetail.singleton.zoneBoss), Text(UIBestiaryDetail.singleton.healthBoss),
             Text(UIBestiaryDetail.singleton.loreBoss)));

        Press(Key.F8);
        Click("Bestiary pages");
        Click("Undiscovered monsters", 182f);
        // No frame passes between the click and this check, so the page must redraw during the
        // click itself.
        Assert.Equal("???", UIBestiaryDetail.singleton.nameBoss.text);
    }

    private static string Text(Il2CppTMPro.TMP_Text text) => text.text;


    [Fact]
    public void DropsShowTheirChancesTheCharmAndWhatWasFound()
    {
        // Discovering Grave Dust is what turns PC_Found on for loot1 below, while loot0 stays
        // unmarked.
        Player.localPlayer.discoveredItems.Add("Grave Dust");
        Open();
        // Without the charm, slot 0 shows its plain 5% and slot 1 shows 50%; once the charm is
        // carried, slot 0 rises to its fatecharm chance of 50%.
        Assert.Equal(("5%", "50%"), (Chance(0), Chance(1)));
        var charmMark = UIBestiaryDetail.singleton.loot0.transform.Find("PC_Fatecharm").GetComponent<UnityEngine.UI.Image>();
        Assert.True(charmMark.gameObject.activeSelf);
        // The mark is tinted while the charm is missing and turns white once it is carried.
        Assert.NotEqual(Color.white, charmMark.color);
        Assert.False(UIBestiaryDetail.singleton.loot1.transform.Find("PC_Fatecharm").gameObject.activeSelf);
        Assert.False(UIBestiaryDetail.singleton.loot0.transform.Find("PC_Found").gameObject.activeSelf);
        Assert.True(UIBestiaryDetail.singleton.loot1.transform.Find("PC_Found").gameObject.activeSelf);
        // The undiscovered drop has its tooltip all the same.
        Assert.True(UIBestiaryDetail.singleton.loot0.tooltip.enabled);

        // Only the main inventory arms the charm. The frame that follows lets the page redraw its
        // chances and tint.
        Player.localPlayer.inventory.Add(new ItemSlot { item = Charm });
        Frames(1);
        Assert.Equal("50%", Chance(0));
        Assert.Equal(Color.white, charmMark.color);
    }

    [Fact]
    public void MoreDropsThanFitShrinkTheGridSoAllShow()
    {
        // Together with the Lich's own two drops this makes eight. Eight 56 px cells with 8 px
        // gaps need 504 px, but eight 40 px cells need 8 × 40 + 7 × 8 = 376, which is why the grid
        // expects 40 and 8 columns.
        for (var i = 0; i < 6; i++) _lich.dropChances.Add(new ItemDropChance { item = Item("Trinket " + i), probability = 0.1f });
        Open();
        var grid = UIBestiaryDetail.singleton.loot0.transform.parent.GetComponent<UnityEngine.UI.GridLayoutGroup>();
        Assert.Equal(new Vector2(40f, 40f), grid.cellSize);
        Assert.Equal(8, grid.constraintCount);
        Assert.Equal(8, Enumerable.Range(0, 8).Count(i => Chance(i) != null));

        Press(Key.F8);
        Click("Bestiary pages");
        // Switching the feature off puts back the game's 56 px cell and 6 columns and removes the
        // chance labels.
        ClickHeaderSwitch();
        Assert.Equal(new Vector2(56f, 56f), grid.cellSize);
        Assert.Equal(6, grid.constraintCount);
        Assert.Null(Chance(0));
    }

    [Fact]
    public void APageThatFailsGoesBackToTheGameLoggedOnce()
    {
        // A drop with no item makes drawing this page throw.
        var ghoul = Boss("Ghoul", Zone("Sunken Crypt"), Vector2.zero);
        ghoul.dropChances.Add(new ItemDropChance { item = null, probability = 0.1f });
        Open(ghoul);
        // Three frames pass, yet the log must hold the message only once, so the failure is not
        // repeated every frame.
        Frames(3);
        // The failed page falls back to the game's own hidden name.
        Assert.Equal("???", UIBestiaryDetail.singleton.nameBoss.text);
        var log = File.ReadAllText(Path.Combine("MelonLoader", "Latest.log"));
        Assert.Single(log.Split('\n'), line => line.Contains("could not draw the page of 'Ghoul'"));
    }

    [Fact]
    public void ASwitchedOffFeatureStopsAndAHookThatThrowsMarksItStopped()
    {
        Open();
        Press(Key.F8);
        Click("Bestiary pages");
        Assert.Contains("Skills", Shown());
        // The header's switch.
        ClickHeaderSwitch();
        Assert.DoesNotContain("Skills", Shown());
        Assert.Equal("???", UIBestiaryDetail.singleton.nameBoss.text);

        ClickHeaderSwitch();
        // Switching back on only redraws after a frame.
        Frames(1);
        Assert.Equal("Lich", UIBestiaryDetail.singleton.nameBoss.text);
        // With no loot grid, switching it off throws.
        Open(Boss("Wraith", Zone("Sunken Crypt"), Vector2.zero));
        // With loot0 gone, the feature's switch-off code throws a NullReferenceException; the mod
        // shows it as stopped and lists the exception in the problem report.
        UIBestiaryDetail.singleton.loot0 = null;
        ClickHeaderSwitch();
        Assert.Contains(Shown(), text => text.StartsWith("Stopped after an error."));
        Click("About");
        Click("Report a problem");
        Assert.Contains("- Bestiary pages: System.NullReferenceException", GUIUtility.systemCopyBuffer);
    }
}

public class BestiarySkillsAndInputTests : ModRun
{
    /// <summary>
    /// Not readonly, because the first test restarts the game and builds a new Lich.
    /// </summary>
    private Monster _lich;

    public BestiarySkillsAndInputTests() => _lich = Lich();

    private void Open() => Example.Host.Open(_lich);

    /// <summary>
    /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so averaging corners 0
    /// and 2 gives the centre: (10,20) and (50,60) give (30,40).
    /// </summary>
    private static Vector2 Middle(Component target)
    {
        var corners = new Vector3[4];
        ((RectTransform)target.transform).GetWorldCorners(corners);
        return ((Vector2)corners[0] + (Vector2)corners[2]) / 2f;
    }

    [Fact]
    public void TheSkillsWindowShowsTheSkillsAndTheirMechanicsAndStaysClosedOnceClosed()
    {
        Open();
        // Open at first, unless an earlier game in this process left it closed.
        if (!Shown().Contains("SKILLS")) Click("Skills");
        var shown = Shown().ToList();
        Assert.Contains("Cold 500", shown);
        Assert.Contains("Stun 25% and enrages", shown);
        Assert.Contains("2s cast    30s cooldown", shown);
        Assert.Contains(shown, text => text.StartsWith("Hits everyone within 8 yd for 500 cold damage. 25% chance to stun for 2 s."));
        Assert.Contains("Bolt: Hits its target for 120 physical damage.", shown);

        // Hovering the middle of the skill's name; two frames let the tooltip appear.
        Mouse.current.position.Set(Middle(Text("Frost Nova")));
        Frames(2);
        Assert.StartsWith("<b>Frost Nova</b>\nHits everyone within 8 yd of", Tooltip);
        Assert.Contains("Stun: 25% chance for 2 s.", Tooltip);

        // Closing the window is remembered: after Restart the page still offers the Skills button
        // but the window stays shut.
        Click("Skills");
        Assert.DoesNotContain("Cold 500", Shown());
        Restart();
        _lich = Lich();
        Open();
        Assert.Contains("Skills", Shown());
        Assert.DoesNotContain("Cold 500", Shown());
    }

    [Fact]
    public void TheWheelScrollsALongSkillsList()
    {
        // Fourteen passives make the list longer than the window, so there is something to scroll.
        var passives = Enumerable.Range(0, 14).Select(i => (ScriptableSkill)new PassiveSkill { name = "Aura " + i });
        _lich.skills.skillTemplates = [.. _lich.skills.skillTemplates, .. passives];
        Open();
        if (!Shown().Contains("SKILLS")) Click("Skills");
        var before = Middle(Text("AT A GLANCE"));
        Mouse.current.position.Set(Middle(Text("Frost Nova")));
        Mouse.current.scroll.Set(new Vector2(0f, -1f));
        Frames(1);
        // One notch down moves the content up by 40 px, compared to one decimal place.
        Assert.Equal(before.y + 40f, Middle(Text("AT A GLANCE")).y, 1);
    }

    [Fact]
    public void AltClickOnAMonsterOpensItsPageAndOnEmptyGroundNothing()
    {
        // A second Lich, spawned by the game as a clone of the first.
        var clone = UnityEngine.Object.Instantiate(_lich.gameObject, Zone("Sunken Crypt").transform);
        clone.name = "Lich(Clone)";
        clone.transform.position = new Vector3(-5f, -5f, 0f);
        Frames(40);
        var screen = Camera.main.WorldToScreenPoint(_lich.transform.position);
        Keyboard.current.leftAltKey.Press();
        // With Alt held, a click 200 px right of the Lich lands on empty ground and the journal
        // stays shut.
        ClickAt(new Vector2(screen.x + 200f, screen.y));
        Assert.False(UIJournal.singleton.panel.activeSelf);
        ClickAt(screen);
        Keyboard.current.leftAltKey.Release();
        Assert.True(UIJournal.singleton.panel.activeSelf);
        Assert.Equal(_lich, UIBestiaryDetail.singleton.monster);
        Assert.Equal("Lich", UIBestiaryDetail.singleton.nameBoss.text);

        // The clone's page has the Watch button of the monster it was cloned from.
        Keyboard.current.leftAltKey.Press();
        ClickAt(Camera.main.WorldToScreenPoint(clone.transform.position));
        Keyboard.current.leftAltKey.Release();
        // The page is the clone's own, yet Watch adds "Lich", the source monster's name, not
        // "Lich(Clone)".
        Assert.Equal(clone.GetComponent<Monster>(), UIBestiaryDetail.singleton.monster);
        Click("Watch");
        Assert.True(PocketCompendium.Core.Tracking.Watchlist.Current.Contains("Lich"));
    }

    [Fact]
    public void TheGamepadMovesFromTheListIntoTheLootThePageButtonsAndTheSkills()
    {
        // The gamepad flag is put back in finally, so a failed assertion does not leave later
        // tests in this process in gamepad mode.
        GameManager.isUsingGamepad = true;
        GameManager.gamepadMenu = UIJournal.singleton.panel;
        try
        {
            Open();
            var system = UnityEngine.EventSystems.EventSystem.current;
            Assert.True(system.currentSelectedGameObject.transform.IsChildOf(UIJournal.singleton.content));
            // Right moves from the list entry into the first drop, whose item tooltip then shows.
            Pad(Gamepad.current.dpad.right);
            Assert.Equal(UIBestiaryDetail.singleton.loot0.gameObject, system.currentSelectedGameObject);
            Assert.Equal("Bone Crown", Tooltip);
            if (!Shown().Contains("SKILLS")) Click("Skills");
            Pad(Gamepad.current.dpad.down);
            Assert.Equal("PC_WatchButton", system.currentSelectedGameObject.name);
            Pad(Gamepad.current.dpad.right);
            Assert.Equal("PC_SkillsButton", system.currentSelectedGameObject.name);
            Pad(Gamepad.current.dpad.right);
            Assert.StartsWith("<b>Frost Nova</b>", Tooltip);
            Pad(Gamepad.current.dpad.left);
            Assert.Equal("PC_SkillsButton", system.currentSelectedGameObject.name);
        }
        finally
        {
            GameManager.isUsingGamepad = false;
        }
    }

    /// <summary>
    /// Press and release fall on separate frames, so the input system sees a full press followed by
    /// a release.
    /// </summary>
    private static void Pad(UnityEngine.InputSystem.Controls.ButtonControl button)
    {
        button.Press();
        Frames(1);
        button.Release();
        Frames(1);
    }
}
