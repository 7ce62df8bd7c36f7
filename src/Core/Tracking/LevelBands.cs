using UnityEngine;

namespace PocketCompendium.Core.Tracking;

/// <summary>
/// The colour band of a monster's level, judged by its difference to the player's level.
/// </summary>
public static class LevelBands
{
    public static LevelBand Of(int monsterLevel, int playerLevel)
    {
        // For example, a monster at level 45 against a player at 40 differs by 5 and is Red; a
        // difference of 11 or more is Skull.
        int difference = monsterLevel - playerLevel;
        if (difference > 10) return LevelBand.Skull;
        if (difference >= 5) return LevelBand.Red;
        if (difference >= 2) return LevelBand.Yellow;
        if (difference >= -1) return LevelBand.White;
        if (difference >= -10) return LevelBand.Green;
        return LevelBand.Gray;
    }
}
