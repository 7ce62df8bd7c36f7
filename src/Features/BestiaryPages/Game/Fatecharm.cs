using Il2Cpp;

namespace PocketCompendium.Features.BestiaryPages.Game;

/// <summary>
/// A dungeon's Fatecharm: carried in the main inventory when a boss of the dungeon dies, it is used
/// up and raises the chances of the drops tied to it. The backpack keeps it safe.
/// </summary>
internal static class Fatecharm
{
    public static ScriptableItem? ForZone(int zoneId) =>
        ZoneInfo.zones != null && ZoneInfo.zones.TryGetValue(zoneId, out var zone) ? zone.fatecharm : null;

    /// <summary>Only the main inventory counts.</summary>
    public static bool Carries(Player player, ScriptableItem? charm)
    {
        if (charm == null || player == null) return false;
        foreach (var slot in player.inventory)
            if (slot != null && slot.amount > 0 && slot.item == charm) return true;
        return false;
    }

    /// <summary>Whether spending the charm on this boss raises any of its drops.</summary>
    public static bool RaisesAny(Monster monster)
    {
        foreach (var drop in monster.dropChances)
            if (Raises(drop)) return true;
        return false;
    }

    /// <summary>A drop is tied to the charm when the charm raises its chance.</summary>
    public static bool Raises(ItemDropChance drop) => drop.probabilityFatecharm > drop.probability;

    /// <summary>The chance the drop has now: the raised one while the charm is carried.</summary>
    public static float Chance(ItemDropChance drop, bool armed) =>
        armed && Raises(drop) ? drop.probabilityFatecharm : drop.probability;
}
