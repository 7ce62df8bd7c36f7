/*
 * Gathers the game's elite and boss list. It then scans loaded monsters, event altars, avatar
 * event altars and summon spawners to find where each listed entry appears, and builds one
 * TrackedMonster per entry with its spawn rules, zone index, spawn point and related monsters.
 * Every scan is filtered by the set of listed names, and the per-name lookups are tried in a fixed
 * order: placed, then altar, then placeholder source. Entries with no tier are skipped, and
 * entries with no source are logged and left out. KeyOf strips the clone suffix from live object
 * names so that they match these same name keys.
 */
using System;
using System.Collections.Generic;
using Il2Cpp;
using Il2CppInterop.Runtime;
using UnityEngine;
using PocketCompendium.Core.Game;

namespace PocketCompendium.Core.Tracking;

/// <summary>
/// Builds the list of tracked elites and bosses from the game's data, with where each one comes from:
/// a respawning placed monster, an event altar whose waves raise it, or a placed monster that may spawn
/// it as its placeholder.
/// </summary>
internal static class Catalogue
{
    /// <summary>
    /// The suffix Unity appends to the name of an instantiated object; KeyOf removes it.
    /// </summary>
    private const string CloneSuffix = "(Clone)";

    public static List<TrackedMonster> Build()
    {
        var elites = GameManager.singleton.elitesBosses;
        // Holds the names of non-null list entries, so two entries sharing a name collapse into
        // one key.
        var keys = new HashSet<string>();
        for (int i = 0; i < elites.Count; i++)
        {
            if (elites[i] != null) keys.Add(elites[i].name);
        }

        // Zone indices by the instance id of each zone's root object.
        Dictionary<int, int> roots = ZoneRoots();

        // Respawning placed monsters, by name.
        var placed = new Dictionary<string, Monster>();

        // Placed monsters that may spawn a tracked monster as their placeholder, by that monster's name.
        var bossSource = new Dictionary<string, Monster>();

        // FindObjectsOfTypeAll also returns prefab assets that sit in no scene, which is why the
        // next checks require a valid scene.
        foreach (UnityEngine.Object found in UnityEngine.Resources.FindObjectsOfTypeAll(Il2CppType.Of<Monster>()))
        {
            Monster monster = found.TryCast<Monster>();
            if (monster == null) continue;
            if (!monster.gameObject.scene.IsValid() || !monster.respawn || monster.isForgotttenAltarEvent) continue;

            string name = monster.gameObject.name;
            // The first respawning match for a name wins, and later duplicates are ignored.
            if (keys.Contains(name) && !placed.ContainsKey(name)) placed[name] = monster;

            Monster placeholder = monster.monsterPH;
            // A source counts only when its placeholder chance is above zero. Unlike placed
            // monsters, a later source for the same name overwrites an earlier one.
            if (placeholder != null && monster.probSpawnPH > 0f && keys.Contains(placeholder.name))
                bossSource[placeholder.name] = monster;
        }

        // Monsters raised by event altars, with the altar and the item that activates it.
        var altarOwner = new Dictionary<string, (Transform Transform, ScriptableItem Item)>();
        // Inactive altars are included. With SortMode.None the order is unspecified, so when two
        // altars raise the same monster, which one ends up recorded is not predictable.
        foreach (UnityEngine.Object found in UnityEngine.Object.FindObjectsByType(Il2CppType.Of<EventAltar>(),
            FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            EventAltar altar = found.TryCast<EventAltar>();
            if (altar == null || altar.defaultEvent == null) continue;
            // Only the altar's default event is read for waves.
            AddAltarMonsters(altarOwner, keys, altar.defaultEvent.listWavesMonsters, altar.transform, altar.requiredActivationItem);
        }

        foreach (UnityEngine.Object found in UnityEngine.Object.FindObjectsByType(Il2CppType.Of<AvatarEventAltar>(),
            FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            AvatarEventAltar altar = found.TryCast<AvatarEventAltar>();
            if (altar == null || altar.avatarEvent == null) continue;
            AddAltarMonsters(altarOwner, keys, altar.avatarEvent.listWavesMonsters, altar.transform, altar.requiredActivationItem);
        }

        // Summon placeholders, by the name of the entity they summon.
        var summons = new Dictionary<string, Monster[]>();
        foreach (UnityEngine.Object found in UnityEngine.Object.FindObjectsByType(Il2CppType.Of<SummonMonster>(),
            FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            SummonMonster summon = found.TryCast<SummonMonster>();
            if (summon == null || summon.summonEntity == null || summon.placeHolders == null) continue;
            // Copies the interop list into a managed array. A later spawner that summons the same
            // entity replaces an earlier one.
            var copy = new Monster[summon.placeHolders.Count];
            for (int i = 0; i < copy.Length; i++) copy[i] = summon.placeHolders[i];
            summons[summon.summonEntity.name] = copy;
        }

        // The capacity is an upper bound, because skipped and unplaced entries add nothing.
        var result = new List<TrackedMonster>(elites.Count);
        for (int index = 0; index < elites.Count; index++)
        {
            Monster monster = elites[index];
            if (monster == null) continue;
            Tier? tier = GameAccess.TierOf(monster);
            if (tier == null) continue;

            string key = monster.name;
            // A placed monster takes precedence over an altar, and an altar over a placeholder
            // source.
            if (placed.TryGetValue(key, out Monster placedPrefab))
            {
                // Summon placeholders are attached only when the placed prefab is summonable and a
                // spawner for its name was found. A non-empty set marks the rules as summoned.
                Monster[] held = placedPrefab.isSummonable && summons.TryGetValue(key, out Monster[] given) ? given : Array.Empty<Monster>();
                result.Add(new TrackedMonster(index, monster, placedPrefab, tier.Value,
                    Rules(placedPrefab, SpawnOrigin.Placed, held.Length > 0),
                    ZoneOf(roots, placedPrefab.transform), SpawnPoint(placedPrefab), held, null));
            }
            else if (altarOwner.TryGetValue(key, out var altar))
            {
                // Altar entries have no placed prefab, so their timing comes from the list entry
                // itself. Their position and zone come from the altar, and they carry its
                // activation item.
                result.Add(new TrackedMonster(index, monster, null, tier.Value,
                    Rules(monster, SpawnOrigin.Altar, false),
                    ZoneOf(roots, altar.Transform), altar.Transform.position, Array.Empty<Monster>(), altar.Item));
            }
            else if (bossSource.TryGetValue(key, out Monster source))
            {
                // The source monster becomes the single related monster, and its spawn point and
                // zone stand in for the tracked one.
                result.Add(new TrackedMonster(index, monster, null, tier.Value,
                    Rules(monster, SpawnOrigin.Placeholder, false),
                    ZoneOf(roots, source.transform), SpawnPoint(source), new[] { source }, null));
            }
            else
            {
                // Such entries are left out, so the result can be shorter than the list, and each
                // TrackedMonster keeps its original list index.
                Log.Warning($"Respawn tracking found no placement, altar or source for {key}.");
            }
        }

        return result;
    }

    /// <summary>The prefab name a live monster was cloned from.</summary>
    public static string KeyOf(Monster monster)
    {
        // Only one trailing suffix is removed: "Wolf(Clone)" gives "Wolf", while
        // "Wolf(Clone)(Clone)" gives "Wolf(Clone)".
        string name = monster.gameObject.name;
        return name.EndsWith(CloneSuffix, StringComparison.Ordinal)
            ? name.Substring(0, name.Length - CloneSuffix.Length)
            : name;
    }

    /// <summary>
    /// Records every tracked monster in an altar's waves against that altar and its activation item;
    /// an altar read later replaces an earlier one.
    /// </summary>
    private static void AddAltarMonsters(Dictionary<string, (Transform, ScriptableItem)> altars,
        HashSet<string> keys, Il2CppSystem.Collections.Generic.List<WaveMonsterSpawnEvent> waves,
        Transform altar, ScriptableItem item)
    {
        // Null wave lists, null waves and null wave entries are all skipped.
        if (waves == null) return;
        var waveEnumerator = waves.GetEnumerator();
        while (waveEnumerator.MoveNext())
        {
            WaveMonsterSpawnEvent wave = waveEnumerator.Current;
            if (wave?.waveMonsters == null) continue;
            var monsterEnumerator = wave.waveMonsters.GetEnumerator();
            while (monsterEnumerator.MoveNext())
            {
                Monster monster = monsterEnumerator.Current?.monster;
                if (monster != null && keys.Contains(monster.name))
                    altars[monster.name] = (altar, item);
            }
        }
    }

    /// <summary>
    /// Copies the monster's timing fields as they stand; the summoned flag comes from the caller.
    /// </summary>
    private static SpawnRules Rules(Monster monster, SpawnOrigin origin, bool summoned) => new(
        origin, monster.respawnTime, monster.deathTime, monster.probabilityRespawn,
        monster.startSpawnTime, monster.endSpawnTime, summoned);

    private static Vector2 SpawnPoint(Monster monster)
    {
        Vector2 start = monster.startPosition;
        // A zero start position is treated as unset and falls back to the current transform
        // position, so a monster really placed at the origin also uses its transform.
        return start == Vector2.zero ? (Vector2)monster.transform.position : start;
    }

    private static Dictionary<int, int> ZoneRoots()
    {
        var roots = new Dictionary<int, int>();
        // Maps the instance id of each zone object to its index in the full zone list. Null zones
        // are skipped, and a repeated id keeps the last index.
        var zones = ZoneInfo.singleton.fullZones;
        for (int i = 0; i < zones.Count; i++)
        {
            if (zones[i] != null) roots[zones[i].GetInstanceID()] = i;
        }
        return roots;
    }

    /// <summary>
    /// Looks up the object at the top of the transform's hierarchy. It returns -1 when that root is
    /// not one of the zone objects.
    /// </summary>
    private static int ZoneOf(Dictionary<int, int> roots, Transform transform) =>
        roots.TryGetValue(transform.root.gameObject.GetInstanceID(), out int zone) ? zone : -1;
}
