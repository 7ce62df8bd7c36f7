using HarmonyLib;

namespace PocketCompendium.Core;

// The mod's one Harmony instance.
public static class Patching
{
    public static Harmony Harmony { get; } = new("PocketCompendium");

    /// <summary>Applies one [HarmonyPatch] class through its attributes.</summary>
    public static void Apply(System.Type patchClass) => Harmony.CreateClassProcessor(patchClass).Patch();
}
