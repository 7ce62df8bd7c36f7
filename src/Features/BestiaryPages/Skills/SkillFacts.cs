using System.Collections.Generic;

namespace PocketCompendium.Features.BestiaryPages.Skills;

internal enum SkillShape
{
    None,
    Target,
    AroundCaster,
    FrontalSquare,
    GroundZones,
}

internal enum SkillThreatKind
{
    Stun,
    Fear,
    Knockback,
}

/// <summary>A chance to stun, fear or knock back the one hit. The chance is a fraction.</summary>
internal sealed class ControlEffect
{
    public SkillThreatKind Kind;
    public double Chance;
    public double MinimumDuration;
    public double MaximumDuration;
    public double Distance;
}

/// <summary>When a skill goes off and how often, and its place in the monster's list (0 is the basic attack).</summary>
internal sealed class SkillDeliveryInput
{
    public double cast_time { get; set; }
    public double cooldown { get; set; }
    public int skill_index { get; set; }
}

/// <summary>
/// What one skill does, at the monster's level. Percent fields hold fractions; a missing field is
/// null.
/// </summary>
internal sealed class SkillEffectInput
{
    public string skill_type { get; set; } = "";
    public bool is_dispel { get; set; }
    public bool affects_random_target { get; set; }
    public bool is_manaburn_skill { get; set; }
    public bool is_magic_debuff { get; set; }
    public bool is_poison_debuff { get; set; }
    public bool is_fire_debuff { get; set; }
    public bool is_cold_debuff { get; set; }
    public bool is_disease_debuff { get; set; }
    public bool is_melee_debuff { get; set; }
    public bool is_permanent { get; set; }
    public bool is_blindness { get; set; }
    public int? summon_count_per_cast { get; set; }
    public int? summoned_monster_level { get; set; }
    public int? max_active_summons { get; set; }
    public string? summoned_monster_name { get; set; }
    public string? damage_type { get; set; }
    public string? damage_over_time_type { get; set; }
    public string? damage_shield_type { get; set; }
    public double? prob_ignore_cleanse { get; set; }
    public double duration_base { get; set; }
    public LinearValue? lifetap_percent { get; set; }
    public LinearValue? healing_per_second_bonus { get; set; }
    public LinearValue? heals_health { get; set; }
    public LinearValue? speed_bonus { get; set; }
    public LinearValue? damage_shield { get; set; }
    public LinearValue? health_percent_per_second_bonus { get; set; }
    public LinearValue? health_max_bonus { get; set; }
    public LinearValue? health_max_percent_bonus { get; set; }
    public LinearValue? mana_per_second_bonus { get; set; }
    public LinearValue? mana_percent_per_second_bonus { get; set; }
    public LinearValue? mana_max_bonus { get; set; }
    public LinearValue? mana_max_percent_bonus { get; set; }
    public LinearValue? energy_per_second_bonus { get; set; }
    public LinearValue? energy_percent_per_second_bonus { get; set; }
    public LinearValue? energy_max_bonus { get; set; }
    public LinearValue? damage_bonus { get; set; }
    public LinearValue? damage_percent_bonus { get; set; }
    public LinearValue? magic_damage_bonus { get; set; }
    public LinearValue? magic_damage_percent_bonus { get; set; }
    public LinearValue? defense_bonus { get; set; }
    public LinearValue? magic_resist_bonus { get; set; }
    public LinearValue? poison_resist_bonus { get; set; }
    public LinearValue? fire_resist_bonus { get; set; }
    public LinearValue? cold_resist_bonus { get; set; }
    public LinearValue? disease_resist_bonus { get; set; }
    public LinearValue? ward_bonus { get; set; }
    public LinearValue? haste_bonus { get; set; }
    public LinearValue? spell_haste_bonus { get; set; }
    public LinearValue? critical_chance_bonus { get; set; }
    public LinearValue? critical_resist_bonus { get; set; }
    public LinearValue? accuracy_bonus { get; set; }
    public LinearValue? block_chance_bonus { get; set; }
    public LinearValue? fear_resist_chance_bonus { get; set; }
    public LinearValue? strength_bonus { get; set; }
    public LinearValue? intelligence_bonus { get; set; }
    public LinearValue? dexterity_bonus { get; set; }
    public LinearValue? constitution_bonus { get; set; }
    public LinearValue? wisdom_bonus { get; set; }
    public LinearValue? charisma_bonus { get; set; }
}

/// <summary>Everything the skills window says about one skill, with the level already folded in.</summary>
internal sealed class MonsterSkillFacts
{
    public SkillDeliveryInput Delivery = new();
    public SkillEffectInput Effect = new();
    public SkillShape Shape;
    public double Reach;
    public bool ProjectileHoming;
    public int RandomGroundZones;
    public int TargetGroundZones;
    public double GroundZoneDiameter;
    public double GroundWarningSeconds;
    // The hit as it lands, the monster's own damage included; null for a skill that deals none.
    public double? Damage;
    public List<ControlEffect> Controls = new();
    public bool SummonsTarget;
    public double SummonMinimumReach;
    public double SummonMaximumReach;
    public bool Heals;
    public double? HealBelowHealth;
    public bool Enrages;
    public double? EnrageBelowHealth;
    // An active skill other than the basic attack gets a card of its own.
    public bool IsSpecial;
    public bool HasCastBar;
}
