/*
 * Checks the mod's map pins and world markers in the Old Mill, where Mill spawns an Ogre, a Wolf
 * and an Owl. Pins finds pin images by name, At matches a pin's anchored position within 0.01, and
 * Markers reads the texts under the markers layer. The tests cover pin positions and clicks, and
 * which monsters get a marker or an edge arrow.
 */
using Example;
using Il2Cpp;
using MelonLoader;
using PocketCompendium.Core.Tracking;
using PocketCompendium.Core.Ui;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Example.Host;

namespace PocketCompendium.Tests;

/// <summary>The map pins and the world markers, in the Old Mill.</summary>
public class MapAndMarkerTests : ModRun
{
    private readonly Monster _ogre, _wolf, _owl;

    public MapAndMarkerTests()
    {
        (_ogre, _wolf, _owl) = Mill();
        // Up at any hour, whatever the game's clock reads by now.
        (_owl.startSpawnTime, _owl.endSpawnTime) = (0, 0);
        Frames(40);
    }

    private static List<RectTransform> Pins() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Image>()
        .Where(i => i.name == "PC_MapPin").Select(i => i.rectTransform).ToList();

    private static bool At(RectTransform pin, float x, float y) => Vector2.Distance(pin.anchoredPosition, new Vector2(x, y)) < 0.01f;

    private static IEnumerable<string> Markers() => Host.Texts()
        .Where(t => t.transform.IsChildOf(Overlay.Markers)).Select(t => t.VisibleText.Replace('\u00A0', ' '));

    [Fact]
    public void WithTheMapOpenEachMonsterOfTheZoneHasAPinWhereItIs()
    {
        Assert.Empty(Pins());
        UIMap.singleton.panel.SetActive(true);
        Frames(2);
        var pins = Pins();
        // One pin for each of the zone's three monsters.
        Assert.Equal(3, pins.Count);
        // The map camera sees 4 pixels to the unit around the world's origin: the Ogre 10 east is 40 right of the middle.
        Assert.Contains(pins, pin => At(pin, 40f, 0f));
        // The Wolf, 30 south, lands 4 × 30 = 120 below the middle.
        Assert.Contains(pins, pin => At(pin, 0f, -120f));
        var ogre = pins.Single(pin => At(pin, 40f, 0f));
        Assert.True(ogre.Find("roundPortrait/glow").GetComponent<UnityEngine.UI.Image>().enabled);
        var wolf = pins.Single(pin => At(pin, 0f, -120f));
        // The dead Wolf's pin shows a time; a leading tilde is trimmed before the check.
        Assert.StartsWith("10:", wolf.Find("tag/time").GetComponent<Il2CppTMPro.TMP_Text>().text.TrimStart('~'));

        // In another zone no pin stays active.
        Player.localPlayer.idZone = 23;
        Frames(2);
        Assert.Empty(Pins().Where(pin => pin.gameObject.activeInHierarchy));
    }

    [Fact]
    public void APinWatchesOnAClickOpensTheBestiaryOnShiftClickAndShowsTheTooltip()
    {
        UIMap.singleton.panel.SetActive(true);
        Frames(2);
        var ogre = Pins().Single(pin => At(pin, 40f, 0f));
        // A plain click watches the Ogre and the tooltip then offers to stop; with shift held, the
        // click opens its bestiary page.
        ClickAt(ogre.position);
        Assert.True(Watchlist.Current.Contains("Ogre"));
        Assert.Contains("Click to stop watching.", Tooltip);
        Keyboard.current.leftShiftKey.Press();
        ClickAt(ogre.position);
        Keyboard.current.leftShiftKey.Release();
        Assert.Equal(_ogre, UIBestiaryDetail.singleton.monster);
    }

    [Fact]
    public void DownMonstersOnScreenHaveMarkersAndUpOnesOffScreenHaveArrows()
    {
        // The Ogre is up on screen; the Owl is up 40 west, off screen; the Wolf died 30 south, off screen too.
        Assert.Equal(["???", "Up · 40 yd"], Markers());
        Kill(_ogre, Il2CppMirror.NetworkTime.localTime);
        Frames(40);
        var markers = Markers().ToList();
        Assert.Contains("???", markers);
        // The dead Ogre's marker now shows a time.
        Assert.Contains(markers, text => text.StartsWith("11:"));
        // Single also proves exactly one ring lies under the markers.
        var marker = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Image>().Single(i => i.name == "ring" && i.transform.IsChildOf(Overlay.Markers));
        Assert.True(marker.enabled);

        Press(Key.F8);
        Click("World markers");
        // Turning off edge arrows on the world markers page removes the Owl's off-screen arrow.
        Click("Edge arrows", 182f);
        Press(Key.F8);
        Frames(2);
        Assert.DoesNotContain("Up · 40 yd", Markers());

        // Unloading the World scene clears every marker.
        Loader.UnloadScene(1, "World");
        Frames(2);
        Assert.Empty(Markers());
    }
}
