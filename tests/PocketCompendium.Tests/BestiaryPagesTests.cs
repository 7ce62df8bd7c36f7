using Il2Cpp;
using PocketCompendium.Core.Feedback;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Example.Host;

namespace PocketCompendium.Tests;

/// <summary>The bestiary pages, on a dungeon boss that the player has not killed yet.</summary>
public class BestiaryPagesTests : ModRun
{
    private readonly Monster _lich;
    private readonly ScriptableItem _charm;

    public BestiaryPagesTests()
    {
        var crypt = Zone("Sunken Crypt");
        _charm = Item("Crypt Charm");
        ZoneInfo.zones[1].fatecharm = _charm;
        _lich = Boss("Lich", crypt, new Vector2(5f, 5f));
        _lich.lore = "It was a king once.";
        _lich.health.max = 5000;
        _lich.combat.damage = 120;
        _lich.combat.magicDamage = 200;
        Drop("Bone Crown", 0.05f, 0.5f);
        Drop("Grave Dust", 0.5f, 0f);
        var bolt = ScriptableObject<TargetDamageSkill>("Bolt");
        var nova = ScriptableObject<AreaDamageSkill>("Frost Nova");
        nova.damageType = "Cold";
        nova.damage.baseValue = 300;
        nova.castTime.baseValue = 2f;
        nova.cooldown.baseValue = 30f;
        nova.castRange.baseValue = 8f;
        nova.stunChance.baseValue = 0.25f;
        nova.stunTime.baseValue = 2f;
        var aura = ScriptableObject<PassiveSkill>("Dread Aura");
        aura.enrageBelowHealth = 0.3f;
        _lich.skills.skillTemplates = [bolt, nova, aura];
    }

    private static T ScriptableObject<T>(string name) where T : ScriptableObject, new() => new() { name = name };

    private static ScriptableItem Item(string name) => new() { name = name, nameItem = name, image = new Sprite { name = name } };

    private void Drop(string item, float chance, float withCharm) =>
        _lich.dropChances.Add(new ItemDropChance { item = Item(item), probability = chance, probabilityFatecharm = withCharm });

    // Each page that is to fail is another monster's, since a failed page stays with the game for the process.
    private void Open(Monster monster = null)
    {
        UIJournal.singleton.OpenBestiary();
        UIBestiaryDetail.singleton.monster = monster ?? _lich;
        Frames(2);
    }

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
        Click("Undiscovered monsters", 182f);
        Assert.Equal("???", UIBestiaryDetail.singleton.nameBoss.text);
    }

    private static string Text(Il2CppTMPro.TMP_Text text) => text.text;

    // The feature's on/off switch, at the top of its settings page.
    private static void ClickHeaderSwitch()
    {
        var corners = new Vector3[4];
        var top = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Image>().Where(i => i.name == "switch")
            .OrderByDescending(i => { i.rectTransform.GetWorldCorners(corners); return corners[1].y; }).First();
        top.rectTransform.GetWorldCorners(corners);
        ClickAt(((Vector2)corners[0] + (Vector2)corners[2]) / 2f);
    }

    [Fact]
    public void DropsShowTheirChancesTheCharmAndWhatWasFound()
    {
        Player.localPlayer.discoveredItems.Add("Grave Dust");
        Open();
        Assert.Equal(("5%", "50%"), (Chance(0), Chance(1)));
        var charmMark = UIBestiaryDetail.singleton.loot0.transform.Find("PC_Fatecharm").GetComponent<UnityEngine.UI.Image>();
        Assert.True(charmMark.gameObject.activeSelf);
        Assert.NotEqual(Color.white, charmMark.color);
        Assert.False(UIBestiaryDetail.singleton.loot1.transform.Find("PC_Fatecharm").gameObject.activeSelf);
        Assert.False(UIBestiaryDetail.singleton.loot0.transform.Find("PC_Found").gameObject.activeSelf);
        Assert.True(UIBestiaryDetail.singleton.loot1.transform.Find("PC_Found").gameObject.activeSelf);
        // The undiscovered drop has its tooltip all the same.
        Assert.True(UIBestiaryDetail.singleton.loot0.tooltip.enabled);

        Player.localPlayer.inventory.Add(new ItemSlot { item = _charm });
        Frames(1);
        Assert.Equal("50%", Chance(0));
        Assert.Equal(Color.white, charmMark.color);
    }

    [Fact]
    public void MoreDropsThanFitShrinkTheGridSoAllShow()
    {
        for (var i = 0; i < 6; i++) Drop("Trinket " + i, 0.1f, 0f);
        Open();
        var grid = UIBestiaryDetail.singleton.loot0.transform.parent.GetComponent<UnityEngine.UI.GridLayoutGroup>();
        Assert.Equal(new Vector2(40f, 40f), grid.cellSize);
        Assert.Equal(8, grid.constraintCount);
        Assert.Equal(8, Enumerable.Range(0, 8).Count(i => Chance(i) != null));

        Press(Key.F8);
        ClickHeaderSwitch();
        Assert.Equal(new Vector2(56f, 56f), grid.cellSize);
        Assert.Equal(6, grid.constraintCount);
        Assert.Null(Chance(0));
    }

    [Fact]
    public void APageThatFailsGoesBackToTheGameLoggedOnce()
    {
        var ghoul = Boss("Ghoul", Zone("Sunken Crypt"), Vector2.zero);
        ghoul.dropChances.Add(new ItemDropChance { item = null, probability = 0.1f });
        Open(ghoul);
        Frames(3);
        Assert.Equal("???", UIBestiaryDetail.singleton.nameBoss.text);
        var log = File.ReadAllText(Path.Combine("MelonLoader", "Latest.log"));
        Assert.Single(log.Split('\n'), line => line.Contains("could not draw the page of 'Ghoul'"));
    }

    [Fact]
    public void ASwitchedOffFeatureStopsAndAHookThatThrowsMarksItStopped()
    {
        Open();
        Press(Key.F8);
        Assert.Contains("Skills", Shown());
        // The header's switch.
        ClickHeaderSwitch();
        Assert.DoesNotContain("Skills", Shown());
        Assert.Equal("???", UIBestiaryDetail.singleton.nameBoss.text);

        ClickHeaderSwitch();
        Frames(1);
        Assert.Equal("Lich", UIBestiaryDetail.singleton.nameBoss.text);
        // With no loot grid, switching it off throws.
        Open(Boss("Wraith", Zone("Sunken Crypt"), Vector2.zero));
        UIBestiaryDetail.singleton.loot0 = null;
        ClickHeaderSwitch();
        Assert.Contains(Shown(), text => text.StartsWith("Stopped after an error."));
        Click("About");
        Click("Report a problem");
        Assert.Contains("- Bestiary pages: System.NullReferenceException", GUIUtility.systemCopyBuffer);
    }
}
