/*
 * Checks the warning socket the mod adds to the game's target frame, which appears when killing
 * the target would use the charm in the main inventory. The constructor spawns the Lich and gives
 * the player zone 1's charm; Target waits two frames after targeting, and Hover puts the mouse on
 * the socket's centre and returns the tooltip.
 */
using Il2Cpp;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Example.Host;

namespace PocketCompendium.Tests;

/// <summary>The warning on the target frame, with the Lich of the Sunken Crypt as the target.</summary>
public class FatecharmsTests : ModRun
{
    private readonly Monster _lich;

    public FatecharmsTests()
    {
        _lich = Lich();
        Player.localPlayer.inventory.Add(new ItemSlot { item = ZoneInfo.zones[1].fatecharm });
    }

    /// <summary>
    /// Null when no socket was ever made, so Shows checks both that it exists and that it is
    /// visible.
    /// </summary>
    private static GameObject Socket => UITarget.singleton.panel.transform.Find("PC_Fatecharm")?.gameObject;

    private static bool Shows => Socket != null && Socket.activeInHierarchy;

    private static void Target(Entity target)
    {
        Player.localPlayer.target = target;
        Frames(2);
    }

    private static string Hover()
    {
        var corners = new Vector3[4];
        ((RectTransform)Socket.transform).GetWorldCorners(corners);
        // Corners 0 and 2 are opposite, bottom left and top right, so their mean is the centre.
        Mouse.current.position.Set(((Vector2)corners[0] + (Vector2)corners[2]) / 2f);
        Frames(2);
        return Tooltip;
    }

    [Fact]
    public void ALivingDungeonBossWarnsThatKillingItUsesTheCharm()
    {
        Target(_lich);
        Assert.True(Shows);
        Assert.Equal("<b>Crypt Charm</b>\nKilling Lich uses the Crypt Charm in your main inventory, and the corpse holds one more piece of equipment.\nMove it to your backpack to keep it.", Hover());
        Assert.Equal(Color.white, Socket.GetComponent<UnityEngine.UI.Image>().color);
    }

    [Fact]
    public void ACharmThatRaisesNoDropTintsTheSocketAndSaysSo()
    {
        _lich.dropChances.RemoveAt(0);
        Target(_lich);
        Assert.NotEqual(Color.white, Socket.GetComponent<UnityEngine.UI.Image>().color);
        Assert.Contains("but it raises none of the drops", Hover());
    }

    [Fact]
    public void NoSocketWithoutAWarnedTargetAndItComesBackRedrawn()
    {
        var ogre = Boss("Ogre", Zone("The Old Mill"), Vector2.zero);
        var bat = Boss("Bat", Zone("Sunken Crypt"), Vector2.zero);
        bat.isBoss = false;
        // A boss in another zone, a non-boss in the charm's zone and no target each show no
        // socket.
        foreach (var target in new Entity[] { ogre, bat, null })
        {
            Target(target);
            Assert.False(Shows);
        }
        Target(_lich);
        Assert.True(Shows);
        Kill(_lich, 0);
        Frames(1);
        Assert.False(Shows);

        // Revived with the charm in the backpack, the Lich still shows none: only the main
        // inventory counts, and the socket returns once the charm is back.
        _lich.state = "IDLE";
        _lich.health.current = 100;
        Player.localPlayer.backpack.Add(Player.localPlayer.inventory[0]);
        Player.localPlayer.inventory.Clear();
        Frames(1);
        Assert.False(Shows);
        Player.localPlayer.inventory.Add(Player.localPlayer.backpack[0]);
        Frames(1);
        Assert.True(Shows);
    }

    [Fact]
    public void SwitchingTheFeatureOffHidesTheSocket()
    {
        Target(_lich);
        Press(Key.F8);
        Click("Fatecharms");
        ClickHeaderSwitch();
        Assert.False(Shows);
    }
}
