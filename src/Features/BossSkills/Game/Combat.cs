using Il2Cpp;

namespace PocketCompendium.Features.BossSkills.Game;

public static class Combat
{
    public static Entity? Pet(Player localPlayer)
    {
        Pet activePet = localPlayer.NetworkactivePet;
        // Uses Pet's own != test and returns a real null, so a caller's plain null check agrees
        // with it.
        return activePet != null ? activePet : null;
    }

    // In combat for three seconds after the last combat action of the player or the pet.
    public static bool InCombat(Player localPlayer, double now)
    {
        if (localPlayer.lastCombatTime + 3.0 > now) return true;

        Entity? pet = Pet(localPlayer);
        return pet != null && pet.lastCombatTime + 3.0 > now;
    }
}
