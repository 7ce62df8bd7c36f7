using System.Collections.Generic;
using System.Linq;
using PocketCompendium.Features.BestiaryPages.Skills;

namespace PocketCompendium.Features.BestiaryPages.Model;

/// <summary>What a monster's skills add up to: the hardest hit of each damage type and the worst of each threat.</summary>
internal sealed class MonsterSkillSummary
{
    public MonsterSkillSummary(IReadOnlyList<MonsterSkillFacts> skills)
    {
        // Skills without damage drop out. Grouping is on the display name of the type, so raw
        // types that share a name merge; each name keeps its highest damage, and the list runs
        // highest first.
        DamageTypes = skills
            .Where(skill => skill.Damage is not null)
            .GroupBy(skill => SkillText.DamageType(skill.Effect.damage_type))
            .Select(group => new KeyValuePair<string, double>(group.Key, group.Max(skill => skill.Damage!.Value)))
            .OrderByDescending(pair => pair.Value)
            .ToList();
        // Ordered by the threat kind's enum value, not by chance. Each kind keeps its highest
        // chance across all skills.
        Threats = skills
            .SelectMany(skill => skill.Controls)
            .GroupBy(control => control.Kind)
            .OrderBy(group => group.Key)
            .Select(group => new KeyValuePair<SkillThreatKind, double>(group.Key, group.Max(control => control.Chance)))
            .ToList();
        // Both summoning monsters and pulling the target count as summoning.
        Summons = skills.Any(skill => skill.Effect.skill_type == "summon_monsters" || skill.SummonsTarget);
        Heals = skills.Any(skill => skill.Heals);
        Enrages = skills.Any(skill => skill.Enrages);
    }

    public IReadOnlyList<KeyValuePair<string, double>> DamageTypes { get; }
    public IReadOnlyList<KeyValuePair<SkillThreatKind, double>> Threats { get; }
    public bool Summons { get; }
    public bool Heals { get; }
    public bool Enrages { get; }
}

/// <summary>The short texts of the skills window: the threats row, a card's sentence and a one-line entry.</summary>
internal static class SkillCardText
{
    /// <summary>For example "Stun 25%, Fear 10%, summons and heals"; empty when there is nothing to fear.</summary>
    public static string Threats(MonsterSkillSummary summary)
    {
        var parts = summary.Threats.Select(threat => $"{threat.Key} {SkillText.Percent(threat.Value)}").ToList();
        if (summary.Summons) parts.Add("summons");
        if (summary.Heals) parts.Add("heals");
        if (summary.Enrages) parts.Add("enrages");
        return SkillText.JoinAnd(parts);
    }

    /// <summary>What the skill does, in a sentence or two.</summary>
    public static string Sentence(MonsterSkillFacts facts, string monsterName)
    {
        var sentences = new List<string>();
        var effect = facts.Effect;
        if (facts.SummonsTarget)
            sentences.Add($"Pulls its target to {monsterName} from {SkillText.Range(facts.SummonMinimumReach, facts.SummonMaximumReach, "yd")} away.");
        if (facts.Damage is double damage)
        {
            string type = SkillText.DamageType(effect.damage_type).ToLowerInvariant();
            sentences.Add($"{Reach(facts, monsterName)} for {SkillText.Number(damage)} {type} damage.");
        }
        foreach (var control in facts.Controls)
            sentences.Add(control.Kind switch
            {
                SkillThreatKind.Stun => $"{SkillText.Percent(control.Chance)} chance to stun for {SkillText.Seconds(control.MaximumDuration)}.",
                SkillThreatKind.Fear => $"{SkillText.Percent(control.Chance)} chance to fear for {SkillText.Seconds(control.MaximumDuration)}.",
                _ => $"{SkillText.Percent(control.Chance)} chance to knock back {SkillText.Yards(control.Distance)}.",
            });
        // Other skill types add no sentence here.
        switch (effect.skill_type)
        {
            case "target_debuff" or "area_debuff":
                sentences.Add(effect.is_dispel ? $"{Reach(facts, monsterName)} and strips their buffs." : $"{Reach(facts, monsterName)} with a debuff.");
                break;
            case "target_buff" or "area_buff":
                sentences.Add($"Strengthens {(effect.skill_type == "area_buff" ? monsterName + " and its allies" : monsterName)}.");
                break;
            case "summon_monsters":
                // A missing count reads as 0.
                sentences.Add($"Summons {SkillText.Number(effect.summon_count_per_cast ?? 0)} {effect.summoned_monster_name}.");
                break;
        }
        if (facts.Heals)
            sentences.Add(facts.HealBelowHealth is double below
                ? $"Heals below {SkillText.Percent(below)} health."
                : "Heals.");
        if (facts.Enrages)
            sentences.Add($"Enrages below {SkillText.Percent(facts.EnrageBelowHealth!.Value)} health.");
        // A skill with none of these facts still gets a sentence.
        return sentences.Count == 0 ? "No effect to show." : string.Join(" ", sentences);
    }

    /// <summary>The basic attack or a passive: its name, then what it does.</summary>
    public static string Line(MonsterSkillFacts facts, string name, string monsterName) =>
        $"<b>{name}</b>: {Sentence(facts, monsterName)}";

    private static string Reach(MonsterSkillFacts facts, string monsterName) => facts.Shape switch
    {
        SkillShape.AroundCaster => facts.Effect.affects_random_target
            ? $"Hits one random target within {SkillText.Yards(facts.Reach)}"
            : $"Hits everyone within {SkillText.Yards(facts.Reach)}",
        SkillShape.FrontalSquare => $"Hits everyone in a {SkillText.Yards(facts.Reach)} square in front of {monsterName}",
        SkillShape.GroundZones => $"Drops {SkillText.Number(facts.RandomGroundZones + facts.TargetGroundZones)} ground zones",
        _ => "Hits its target",
    };
}
