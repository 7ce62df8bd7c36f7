using Il2Cpp;

namespace PocketCompendium.Features.BestiaryPages.Skills;

/// <summary>
/// Reads one of a monster's skill assets at the level the monster has it. Every number is taken at
/// that level, so the texts read only base values.
/// </summary>
internal static class SkillEffectExtractor
{
    // The target frame shows a cast bar only for casts at least this long.
    private const double CastBarSeconds = 1.0;

    /// <summary>
    /// damage and magicDamage are the monster's own. Index 0 and passives are never counted as
    /// special.
    /// </summary>
    public static MonsterSkillFacts From(ScriptableSkill skill, int damage, int magicDamage, int level, int index)
    {
        var castTime = skill.castTime.Get(level);
        var facts = new MonsterSkillFacts
        {
            Delivery = new SkillDeliveryInput { cast_time = castTime, cooldown = skill.cooldown.Get(level), skill_index = index },
            Reach = skill.castRange.Get(level),
            IsSpecial = index > 0 && skill is not PassiveSkill,
            HasCastBar = castTime >= CastBarSeconds,
        };
        var effect = facts.Effect;
        switch (skill)
        {
            case DamageSkill hit:
                // Only the "Physical" type adds the monster's physical damage; every other type
                // adds its magic damage.
                ReadDamage(facts, hit, SkillText.DamageType(hit.damageType) == "Physical" ? damage : magicDamage, level);
                break;
            case BuffSkill buff:
                ReadBuff(facts, buff, level);
                break;
            case HealSkill heal:
                // AreaHealSkill is tested inside the HealSkill case, so area heals take this same
                // branch.
                effect.skill_type = heal is AreaHealSkill ? "area_heal" : "target_heal";
                facts.Shape = heal is AreaHealSkill ? SkillShape.AroundCaster : SkillShape.Target;
                facts.Heals = true;
                effect.heals_health = At(heal.healsHealth.Get(level));
                // A threshold of zero or less counts as none, and the card then reads just
                // "Heals."
                facts.HealBelowHealth = heal.belowHealth > 0f ? heal.belowHealth : null;
                break;
            case SummonSkill summon:
                effect.skill_type = "summon_monsters";
                facts.Shape = SkillShape.Target;
                effect.summon_count_per_cast = summon.countPerCast;
                // The monster reference goes through Unity's null check before its name is read.
                effect.summoned_monster_name = summon.monster != null ? summon.monster.name : null;
                effect.summoned_monster_level = summon.summonLevel;
                effect.max_active_summons = summon.maxActive;
                break;
            case SummonTargetSkill pull:
                effect.skill_type = "summon_target";
                facts.SummonsTarget = true;
                facts.SummonMinimumReach = pull.minDistance;
                facts.SummonMaximumReach = pull.maxDistance;
                // Other skill classes leave the type and shape at their defaults.
                break;
        }
        return facts;
    }

    private static void ReadDamage(MonsterSkillFacts facts, DamageSkill skill, int monsterDamage, int level)
    {
        var effect = facts.Effect;
        (effect.skill_type, facts.Shape) = skill switch
        {
            AreaDamageSkill => ("area_damage", SkillShape.AroundCaster),
            FrontalDamageSkill { projectiles: true } => ("frontal_projectiles", SkillShape.FrontalSquare),
            FrontalDamageSkill => ("frontal_damage", SkillShape.FrontalSquare),
            GroundZonesSkill => ("ground_zones", SkillShape.GroundZones),
            _ => ("target_damage", SkillShape.Target),
        };
        effect.damage_type = skill.damageType;
        effect.is_manaburn_skill = skill.manaburn;
        effect.affects_random_target = skill is AreaDamageSkill { randomTarget: true };
        effect.lifetap_percent = At(skill.lifetap.Get(level));
        facts.ProjectileHoming = skill is FrontalDamageSkill { homing: true };
        if (skill is GroundZonesSkill zones)
        {
            facts.RandomGroundZones = zones.randomZones;
            facts.TargetGroundZones = zones.targetZones;
            facts.GroundZoneDiameter = zones.zoneDiameter;
            facts.GroundWarningSeconds = zones.warningTime;
        }
        // The hit adds the skill's damage to the monster's own of the same kind.
        facts.Damage = skill.damage.Get(level) + monsterDamage;
        // A chance of zero or less adds nothing. Stun and fear have no distance, knockback has no
        // duration, and minimum and maximum duration are always equal.
        Control(facts, SkillThreatKind.Stun, skill.stunChance.Get(level), skill.stunTime.Get(level), 0);
        Control(facts, SkillThreatKind.Fear, skill.fearChance.Get(level), skill.fearTime.Get(level), 0);
        Control(facts, SkillThreatKind.Knockback, skill.knockbackChance.Get(level), 0, skill.knockbackDistance);
    }

    private static void ReadBuff(MonsterSkillFacts facts, BuffSkill skill, int level)
    {
        var effect = facts.Effect;
        (effect.skill_type, facts.Shape) = skill switch
        {
            AreaDebuffSkill => ("area_debuff", SkillShape.AroundCaster),
            TargetDebuffSkill => ("target_debuff", SkillShape.Target),
            AreaBuffSkill => ("area_buff", SkillShape.AroundCaster),
            PassiveSkill => ("passive", SkillShape.None),
            _ => ("target_buff", SkillShape.Target),
        };
        effect.duration_base = skill.buffTime.Get(level);
        effect.is_permanent = skill.permanent;
        effect.prob_ignore_cleanse = skill.cleanseResist;
        effect.is_blindness = skill.blindness;
        effect.speed_bonus = At(skill.speedBonus.Get(level));
        effect.health_max_bonus = At(skill.healthMaxBonus.Get(level));
        effect.damage_bonus = At(skill.damageBonus.Get(level));
        effect.defense_bonus = At(skill.defenseBonus.Get(level));
        effect.magic_resist_bonus = At(skill.magicResistBonus.Get(level));
        effect.haste_bonus = At(skill.hasteBonus.Get(level));
        effect.healing_per_second_bonus = At(skill.healingPerSecondBonus.Get(level));
        effect.damage_over_time_type = skill.damageOverTimeType;
        // For buffs, healing per second above zero is what counts as healing.
        facts.Heals = skill.healingPerSecondBonus.Get(level) > 0f;
        if (skill is DebuffSkill debuff)
        {
            effect.is_dispel = debuff.dispel;
            effect.is_magic_debuff = debuff.magicDebuff;
            effect.is_poison_debuff = debuff.poisonDebuff;
            effect.is_fire_debuff = debuff.fireDebuff;
            effect.is_cold_debuff = debuff.coldDebuff;
            effect.is_disease_debuff = debuff.diseaseDebuff;
            effect.is_melee_debuff = debuff.meleeDebuff;
        }
        // Only a passive with a positive threshold enrages.
        if (skill is PassiveSkill { enrageBelowHealth: > 0f } passive)
        {
            facts.Enrages = true;
            facts.EnrageBelowHealth = passive.enrageBelowHealth;
        }
    }

    private static void Control(MonsterSkillFacts facts, SkillThreatKind kind, double chance, double duration, double distance)
    {
        if (chance > 0)
            facts.Controls.Add(new ControlEffect
            {
                Kind = kind, Chance = chance, MinimumDuration = duration, MaximumDuration = duration, Distance = distance,
            });
    }

    // Already at the monster's level, so nothing more grows per level.
    private static LinearValue At(double value) => new(value, 0);
}
