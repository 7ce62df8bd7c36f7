using System.Collections.Generic;
using Il2Cpp;
using Il2CppInterop.Runtime;
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Text;
using PocketCompendium.Features.BossSkills.Game;
using PocketCompendium.Features.BossSkills.Model;
using Combat = PocketCompendium.Features.BossSkills.Game.Combat;

namespace PocketCompendium.Features.BossSkills.Ui;

/// <summary>
/// Finds the living monsters of the shown tiers that have skills to count down, and marks the ones
/// the player is fighting. The mark is kept from scan to scan while the monster is around.
/// </summary>
internal sealed class EnemyDiscovery
{
    private readonly BossSkillsSettings _settings;
    private readonly Dictionary<uint, EnemyInfo> _known = new();
    // The latest cast end seen of each monster, so a new cast shows as a later one.
    private readonly Dictionary<uint, double> _lastCast = new();

    public EnemyDiscovery(BossSkillsSettings settings) => _settings = settings;

    /// <summary>Refills the list; false when there is no player to fight with.</summary>
    public bool Discover(double now, List<EnemyInfo> enemies)
    {
        enemies.Clear();
        var player = GameAccess.LocalPlayer;
        if (player == null) return false;
        var seen = new HashSet<uint>();
        foreach (var found in UnityEngine.Object.FindObjectsOfType(Il2CppType.Of<Monster>()))
        {
            var monster = found.TryCast<Monster>();
            var tier = monster != null ? GameAccess.TierOf(monster) : null;
            if (tier == null || !_settings.Shows(tier.Value)) continue;
            seen.Add(monster.netId);
            var info = Info(monster, tier.Value);
            if (!info.Engaged && StartedCast(monster) && Combat.InCombat(player, now) && Fights(monster, player))
                info.Engaged = true;
            var alive = monster.state != "DEAD" && monster.health.current > 0;
            if (RelevanceFilter.ShouldPreviewTarget(tier == Tier.Boss, tier == Tier.Elite, tier == Tier.Fabled, alive, info.Skills.Count))
                enemies.Add(info);
        }
        foreach (var netId in new List<uint>(_known.Keys))
        {
            if (seen.Contains(netId)) continue;
            _known.Remove(netId);
            _lastCast.Remove(netId);
        }
        return true;
    }

    private EnemyInfo Info(Monster monster, Tier tier)
    {
        if (_known.TryGetValue(monster.netId, out var info) && info.Monster == monster) return info;
        info = new EnemyInfo
        {
            NetId = monster.netId,
            Name = GameText.MonsterName(monster),
            Tier = tier,
            TierColor = GameAccess.TierColor(tier),
            Portrait = GameAccess.Portrait(monster),
            Monster = monster,
        };
        var templates = monster.skills?.skillTemplates;
        // Index 0 is the basic attack, and a skill without a cooldown has nothing to count down.
        for (var index = 1; templates != null && index < templates.Length; index++)
        {
            var template = templates[index];
            if (template == null) continue;
            var cooldown = template.cooldown.Get(Level(monster, index));
            if (cooldown > 0f)
                info.Skills.Add(new TrackedSkill { Index = index, Name = GameText.SkillName(template), Icon = template.image, TotalCooldown = cooldown });
        }
        _known[monster.netId] = info;
        return info;
    }

    internal static int Level(Monster monster, int index) =>
        monster.skills.skills != null && index < monster.skills.skills.Count ? monster.skills.skills[index].level : 1;

    private bool StartedCast(Monster monster)
    {
        var latest = 0.0;
        var skills = monster.skills?.skills;
        for (var index = 0; skills != null && index < skills.Count; index++)
            latest = System.Math.Max(latest, skills[index].castTimeEnd);
        var started = _lastCast.TryGetValue(monster.netId, out var before) && latest > before;
        _lastCast[monster.netId] = latest;
        return started;
    }

    // The monster is after the player or the player's pet.
    private static bool Fights(Monster monster, Player player)
    {
        var pet = Combat.Pet(player);
        if (monster.target != null && (monster.target == player || monster.target == pet)) return true;
        foreach (var entity in monster.aggroList)
            if (entity == player || (pet != null && entity == pet)) return true;
        return false;
    }
}
