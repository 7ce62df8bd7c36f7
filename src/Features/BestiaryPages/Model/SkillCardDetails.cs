/*
 * Builds the rich-text hover description for a monster skill card from one MonsterSkillFacts
 * record. Hover either returns a single summon-target sentence or assembles paragraphs in a fixed
 * order: delivery shape, damage, controls, lifetap, debuff resistance and cleanse or dispel, buff
 * effects, healing, summons, enrage and cast bar. The paragraphs are then joined with blank lines.
 * The private helpers each return or append paragraphs, and they read numbers through Value, which
 * turns a missing LinearValue into zero so absent stats add no text. ResistStat throws for any
 * type outside its five names, so Physical is always routed to Armor Class before it is called.
 */
using System;
using System.Collections.Generic;
using PocketCompendium.Features.BestiaryPages.Skills;

namespace PocketCompendium.Features.BestiaryPages.Model;

internal static class SkillCardDetails
{
    /// <summary>
    /// Returns bold-marked text with embedded newlines. Paragraph order follows the order of the
    /// checks below, so moving a check reorders the card.
    /// </summary>
    public static string Hover(MonsterSkillFacts skill, string skillName, string monsterName)
    {
        // A summon-target skill returns only this one paragraph and skips every other section.
        // CastBar gets a leading space here so its sentence runs on inline instead of forming its
        // own paragraph.
        if (skill.SummonsTarget)
        {
            return $"<b>{skillName}</b>\nSummons {monsterName}'s target from {SkillText.Range(skill.SummonMinimumReach, skill.SummonMaximumReach, "yd")} away and stuns it for {SkillText.Seconds(2.0)}.{CastBar(skill, monsterName, " ")} {monsterName} cannot summon a target within {SkillText.Yards(skill.SummonMinimumReach)}.";
        }

        List<string> paragraphs = [];
        string delivery = Delivery(skill, monsterName);
        // The delivery line sits under the bold name and is left out when Delivery returns an
        // empty string.
        paragraphs.Add($"<b>{skillName}</b>" + (delivery.Length == 0 ? "" : "\n" + delivery));
        SkillEffectInput effect = skill.Effect;
        // Damage reads skill.Damage with the null-forgiving operator, so this null check is what
        // keeps that call from failing.
        if (skill.Damage is not null)
            paragraphs.Add(Damage(skill));
        // Adds one paragraph per control effect, in list order.
        foreach (ControlEffect control in skill.Controls)
            paragraphs.Add(Control(control));
        // Lifetap shows only for a positive percentage. A null field reads as zero through Value
        // and is skipped.
        if (Value(effect.lifetap_percent) > 0.0)
            paragraphs.Add($"Lifetap: Heals {monsterName} for {SkillText.Percent(Value(effect.lifetap_percent))} of each hit's damage after the target's defenses, Ward and Mana Shield, rounded down. Damage beyond the target's remaining health still counts. Lifetap healing bonuses multiply the healing.");
        // Only debuff types get a resist-chance paragraph, followed by either the dispel wording
        // or the cleanse wording. These come before the buff effects that the next switch adds.
        switch (effect.skill_type)
        {
            case "target_debuff" or "area_debuff":
                paragraphs.Add(DebuffResistance(effect));
                if (effect.is_dispel)
                    paragraphs.Add("Dispel: Removes beneficial buffs from you and your pets. If it lands, you lose skill, food, potion and relic buffs. Rest and Bard songs stay. Pets also lose Rest.");
                else
                    paragraphs.Add(CleanseResistance(effect));
                break;
        }
        switch (effect.skill_type)
        {
            // Buffs, debuffs and passives all share BuffEffects, so debuffs list their stat and
            // speed penalties after their resist and cleanse text.
            case "target_buff" or "area_buff" or "target_debuff" or "area_debuff" or "passive":
                BuffEffects(skill, monsterName, paragraphs);
                break;
        }
        if (skill.Heals)
            Healing(skill, monsterName, paragraphs);
        // Needs a non-null, non-zero count and the summon_monsters type. A negative count means
        // one per aggro-list entry, so -1 gives "1 X per player or mercenary on its aggro list"
        // and 3 gives "3 X".
        if (effect.summon_count_per_cast is not (null or 0) && effect.skill_type == "summon_monsters")
        {
            string summonedCount = effect.summon_count_per_cast < 0
                ? $"{SkillText.Number(1.0)} {effect.summoned_monster_name} per player or mercenary on its aggro list"
                : $"{SkillText.Number(effect.summon_count_per_cast ?? 0)} {effect.summoned_monster_name}";
            paragraphs.Add($"Summons: Summons {summonedCount} at level {SkillText.Number(effect.summoned_monster_level ?? 0)}, up to {SkillText.Number(effect.max_active_summons ?? 0)} active at once.");
        }
        // EnrageBelowHealth is read with .Value, so a skill with Enrages set must also carry a
        // threshold or this throws.
        if (skill.Enrages)
            paragraphs.Add($"Enrage: Below {SkillText.Percent(skill.EnrageBelowHealth!.Value)} health, {monsterName} deals {SkillText.Percent(0.5)} to {SkillText.Percent(0.75)} more non-spell damage.");
        // An empty prefix makes the cast-bar sentence its own final paragraph. Non-special skills
        // return an empty string and add nothing.
        string castBar = CastBar(skill, monsterName, "");
        if (castBar.Length > 0)
            paragraphs.Add(castBar);
        // Blank lines separate the paragraphs.
        return string.Join("\n\n", paragraphs);
    }

    /// <summary>
    /// Maps the skill shape to one sentence, using skill_type and affects_random_target to pick the
    /// wording. Shapes not listed give an empty string. The homing sentence is appended after
    /// whatever the shape produced.
    /// </summary>
    private static string Delivery(MonsterSkillFacts skill, string monsterName) => skill.Shape switch
    {
        SkillShape.FrontalSquare => skill.Effect.skill_type == "frontal_projectiles"
            ? $"Fires projectiles at targets in a {SkillText.Yards(skill.Reach)} square in front of {monsterName}."
            : $"Hits everyone in a {SkillText.Yards(skill.Reach)} square in front of {monsterName}.",
        SkillShape.AroundCaster => skill.Effect.skill_type is "area_buff" or "area_heal" ? $"Affects {monsterName} and every monster within {SkillText.Yards(skill.Reach)}." : skill.Effect.affects_random_target ? $"Hits one random target within {SkillText.Yards(skill.Reach)} of {monsterName}." : $"Hits everyone within {SkillText.Yards(skill.Reach)} of {monsterName}.",
        SkillShape.GroundZones => $"Creates {SkillText.Number(skill.RandomGroundZones)} random ground zones within {SkillText.Yards(skill.Reach)} of {monsterName} and {SkillText.Number(skill.TargetGroundZones)} on its target. Each zone is {SkillText.Yards(skill.GroundZoneDiameter)} wide and warns for {SkillText.Seconds(skill.GroundWarningSeconds)} before it hits.",
        SkillShape.Target => skill.Effect.skill_type == "target_buff" ? $"Affects {monsterName}." : skill.Effect.skill_type == "summon_monsters" ? "" : $"Hits the target within {SkillText.Yards(skill.Reach)}.",
        _ => ""
    } + (skill.ProjectileHoming ? " Projectiles home in on their targets, so moving does not dodge them." : "");

    /// <summary>
    /// A mana-burn skill gets the bypass wording. Otherwise Physical damage is reduced by Armor
    /// Class and any other type by its matching resist. At 0.05% per point, 1,800 points reach the
    /// 90% cap.
    /// </summary>
    private static string Damage(MonsterSkillFacts skill)
    {
        // The display name is compared with "Physical" below and passed to ResistStat, so a type
        // outside Physical and the five resist names makes ResistStat throw.
        string damageType = SkillText.DamageType(skill.Effect.damage_type);
        string deliveredDamage = $"Skill Damage: {SkillText.Number(skill.Damage!.Value)} {damageType.ToLowerInvariant()}.";
        if (skill.Effect.is_manaburn_skill)
            return deliveredDamage + " Bypasses avoidance, Armor Class and resistance. Random variance, Combat Advantage, the level adjustment and critical hits still apply.";
        return damageType == "Physical"
            ? deliveredDamage + $" Each point of your Armor Class removes {SkillText.Percent(0.0005)} of it, up to {SkillText.Percent(0.9)}. Physical hits can also be blocked or missed."
            : deliveredDamage + $" Each point of your {ResistStat(damageType)} removes {SkillText.Percent(0.0005)} of it, up to {SkillText.Percent(0.9)}, and adds {SkillText.Percent(0.0005)} to your chance to resist it outright.";
    }

    private static string Control(ControlEffect control)
    {
        // Chance and duration are formatted once and shared by all three wordings.
        string chance = SkillText.Percent(control.Chance);
        string duration = SkillText.Range(control.MinimumDuration, control.MaximumDuration, "s");
        if (control.Kind == SkillThreatKind.Stun)
            return $"Stun: {chance} chance for {duration}. A feared target cannot be stunned, and a shorter stun cannot shorten an existing stun. Stuns dismount you.";
        if (control.Kind == SkillThreatKind.Fear)
            return $"Fear: {chance} chance for {duration}. Every boss and any monster or companion whose page lists Immune to Fear is immune. A hit that stuns cannot also cause fear. The target's Fear Resist is a separate chance to avoid fear, even when this skill's fear chance succeeds. Reapplying fear can shorten it. Fear dismounts you.";
        // Every Kind other than Stun and Fear falls through to the knockback wording, which uses
        // Distance instead of the duration range.
        return $"Knockback: {chance} chance to push the target back {SkillText.Yards(control.Distance)} and stun it for {SkillText.Seconds(0.25)}. Cannot affect a stunned target or a hit that causes stun or fear. If an obstacle blocks the path, the target also takes {SkillText.Percent(0.0125)} of the damage just dealt, rounded up to at least {SkillText.Number(1.0)}. Targets {SkillText.Number(15.0)} or more levels above the attacker cannot be knocked back, unless the attacker is a boss.";
    }

    /// <summary>
    /// With no debuff flag set there is no resist roll. Otherwise the resisting stat comes from
    /// DebuffStat; for example, 200 Magic Resist at 0.05% per point gives a 10% base resist chance.
    /// </summary>
    private static string DebuffResistance(SkillEffectInput effect)
    {
        string? stat = DebuffStat(effect);
        return stat is null ? "Resist Chance: The target gets no resist roll against this debuff." : $"Resist Chance: Each point of the target's {stat} adds {SkillText.Percent(0.0005)} to its chance to resist this {(effect.is_dispel ? "skill" : "debuff")}. Each {SkillText.Percent(0.01)} of the caster's Accuracy subtracts {SkillText.Percent(0.01)} from that chance. Each level the target is above the caster adds {SkillText.Percent(0.005)}, and each level below subtracts {SkillText.Percent(0.005)}, up to {SkillText.Percent(0.1)} either way. The chance stays between {SkillText.Percent(0.0)} and {SkillText.Percent(0.9)}.";
    }

    private static string CleanseResistance(SkillEffectInput effect)
    {
        // Only debuffs flagged with one of these five types can be cleansed at all; any other
        // debuff is reported as uncleansable whatever its prob_ignore_cleanse is.
        bool cleanseable = effect.is_magic_debuff || effect.is_poison_debuff || effect.is_fire_debuff || effect.is_cold_debuff || effect.is_disease_debuff;
        if (!cleanseable)
            return "Cleanse Resist: No cleanse can remove this debuff.";
        // A missing Cleanse Resist reads as zero, which falls into the single-cast branch below.
        double cleanseResist = effect.prob_ignore_cleanse ?? 0.0;
        if (cleanseResist >= 1.0)
            return "Cleanse Resist: This debuff cannot be cleansed.";
        if (cleanseResist <= 0.0)
            return "Cleanse Resist: A matching cleanse removes this debuff completely in a single cast.";
        // Between 0 and 1 the debuff has three layers. For example, 25% Cleanse Resist gives each
        // of the two uncertain layers a 75% × (100% + Accuracy) chance of removal.
        string detail = $"Cleanse Resist: This debuff has {SkillText.Percent(cleanseResist)} Cleanse Resist and three layers. Cleansing removes the debuff only after all three are gone. A matching cleanse always removes one layer. Each of the other two layers has an independent {SkillText.Percent(1.0 - cleanseResist)} multiplied by ({SkillText.Percent(1.0)} + the cleansing caster's Accuracy) chance of removal, limited to {SkillText.Percent(0.0)} to {SkillText.Percent(1.0)}. At {SkillText.Percent(1.0)}, one cast removes all three layers.";
        // A negative healing_per_second_bonus is how damage over time is encoded, so only those
        // debuffs get the reduced-tick wording.
        if (Value(effect.healing_per_second_bonus) < 0.0)
            detail += $" After a cleanse removes layers, each damage tick deals {SkillText.Percent(0.85)} with two layers left and {SkillText.Percent(0.7)} with one, rounded up.";
        return detail;
    }

    private static void BuffEffects(MonsterSkillFacts skill, string monsterName, List<string> paragraphs)
    {
        SkillEffectInput effect = skill.Effect;
        // Permanent takes precedence over duration_base. A zero or negative duration adds no
        // suffix. The same suffix ends every paragraph this method adds, except the buff
        // cleanse-resist line.
        string duration = effect.is_permanent ? " This effect is permanent." : effect.duration_base > 0.0 ? " Lasts " + SkillText.Seconds(effect.duration_base) + "." : "";
        double speedChange = Value(effect.speed_bonus);
        // Speed thresholds are checked from most negative upward. For example, -60 is Sleep, -30
        // is Root, -5 is a slow of 5 and +5 is a speed increase. A change of zero adds nothing.
        if (speedChange <= -50.0)
            paragraphs.Add($"Sleep: Stops movement and action, cancels a monster's cast and makes it drop its target. Direct damage, ordinary damage-over-time ticks and applying a damage-over-time debuff wake the target. Ordering your pet to attack a sleeping monster or NPC also wakes it. Reaper Form health drain does not. Bosses and elite monsters always resist sleep. Every {SkillText.Seconds(6.0)}, a sleeping monster, NPC or pet rolls to wake. Each point of its Magic Resist adds {SkillText.Percent(0.001)} to that chance, which stays between {SkillText.Percent(0.05)} and {SkillText.Percent(0.95)}.{duration}");
        else if (speedChange <= -10.0)
            paragraphs.Add("Root: Stops movement and does not break when the target takes damage. A rooted companion or mercenary has a " + SkillText.Percent(0.1) + " chance to break free every second. A rooted player has no automatic break-free roll." + duration);
        else if (speedChange < 0.0)
            paragraphs.Add("Slow: Reduces speed by " + SkillText.Number(-speedChange) + "." + duration);
        else if (speedChange > 0.0)
            paragraphs.Add("Movement: Increases speed by " + SkillText.Number(speedChange) + "." + duration);
        if (effect.is_blindness)
            paragraphs.Add("Blindness: Covers the affected player's screen with a black overlay. It changes no combat stats and affects only players. The overlay fades out over " + SkillText.Seconds(1.0) + " when the effect ends." + duration);

        if (Value(effect.healing_per_second_bonus) < 0.0)
        {
            // Melee debuffs and Physical ticks are reduced by Armor Class; a null or empty type is
            // treated as Magic both here and in the damage wording.
            string damageOverTimeType = string.IsNullOrEmpty(effect.damage_over_time_type) ? "Magic" : effect.damage_over_time_type;
            // For types outside the five resist names, ResistStat throws unless the debuff is
            // melee or Physical.
            string resistedStat = effect.is_melee_debuff || damageOverTimeType == "Physical" ? "Armor Class" : ResistStat(damageOverTimeType);
            // The per-second amount is shown as the positive magnitude of the negative healing
            // value.
            paragraphs.Add($"Damage over Time: {SkillText.Number(-Value(effect.healing_per_second_bonus))} {damageOverTimeType.ToLowerInvariant()} damage per second. Each point of the target's {resistedStat} reduces each damage tick by {SkillText.Percent(0.0005)}, up to {SkillText.Percent(0.9)}." + duration);
        }
        // A negative percentage is a drain, and its magnitude is shown. Positive values are
        // handled by Healing instead.
        if (Value(effect.health_percent_per_second_bonus) < 0.0)
            paragraphs.Add("Health Drain: Removes " + SkillText.Percent(-Value(effect.health_percent_per_second_bonus)) + " of the target's maximum health per second." + duration);
        // Each resource field that is non-zero gets its own paragraph. The energy fields are
        // worded as rage.
        ResourceChange(paragraphs, effect.mana_per_second_bonus, "mana", false, duration);
        ResourceChange(paragraphs, effect.mana_percent_per_second_bonus, "maximum mana", true, duration);
        ResourceChange(paragraphs, effect.energy_per_second_bonus, "rage", false, duration);
        ResourceChange(paragraphs, effect.energy_percent_per_second_bonus, "maximum rage", true, duration);

        // All stat changes are gathered into a single sentence joined with "and", and the
        // paragraph is only added when at least one change is non-zero.
        List<string> statChanges = [];
        AddChange(statChanges, effect.health_max_bonus, "maximum health");
        AddChange(statChanges, effect.health_max_percent_bonus, "maximum health", true);
        AddChange(statChanges, effect.mana_max_bonus, "maximum mana");
        AddChange(statChanges, effect.mana_max_percent_bonus, "maximum mana", true);
        AddChange(statChanges, effect.energy_max_bonus, "maximum rage");
        AddChange(statChanges, effect.damage_bonus, "Attack Power");
        AddChange(statChanges, effect.damage_percent_bonus, "Attack Power", true);
        AddChange(statChanges, effect.magic_damage_bonus, "Spell Power");
        AddChange(statChanges, effect.magic_damage_percent_bonus, "Spell Power", true);
        // Armor Class and Magic Resist of 10,000 or more together are shown as direct damage
        // immunity. In that case none of the six defense and resist changes are listed. With
        // 10,000 Armor Class and 5,000 Magic Resist, each is listed as a normal increase instead.
        if (Value(effect.defense_bonus) >= 10000.0 && Value(effect.magic_resist_bonus) >= 10000.0)
            paragraphs.Add("Direct Damage Immunity: Makes the wearer immune to direct damage." + duration);
        else
        {
            AddChange(statChanges, effect.defense_bonus, "Armor Class");
            AddChange(statChanges, effect.magic_resist_bonus, "Magic Resist");
            AddChange(statChanges, effect.poison_resist_bonus, "Poison Resist");
            AddChange(statChanges, effect.fire_resist_bonus, "Fire Resist");
            AddChange(statChanges, effect.cold_resist_bonus, "Cold Resist");
            AddChange(statChanges, effect.disease_resist_bonus, "Disease Resist");
        }
        // These stats are listed whether or not the immunity case applied.
        AddChange(statChanges, effect.ward_bonus, "Ward");
        AddChange(statChanges, effect.haste_bonus, "Haste", true);
        AddChange(statChanges, effect.spell_haste_bonus, "Spell Casting Haste", true);
        AddChange(statChanges, effect.critical_chance_bonus, "Critical Strike", true);
        AddChange(statChanges, effect.critical_resist_bonus, "Critical Resist", true);
        AddChange(statChanges, effect.accuracy_bonus, "Accuracy", true);
        AddChange(statChanges, effect.block_chance_bonus, "Block Chance", true);
        AddChange(statChanges, effect.fear_resist_chance_bonus, "Fear Resist", true);
        AddChange(statChanges, effect.strength_bonus, "Strength");
        AddChange(statChanges, effect.intelligence_bonus, "Intelligence");
        AddChange(statChanges, effect.dexterity_bonus, "Dexterity");
        AddChange(statChanges, effect.constitution_bonus, "Constitution");
        AddChange(statChanges, effect.wisdom_bonus, "Wisdom");
        AddChange(statChanges, effect.charisma_bonus, "Charisma");
        if (statChanges.Count > 0)
            paragraphs.Add("Stat Changes: " + SkillText.JoinAnd(statChanges) + "." + duration);

        if (Value(effect.damage_shield) > 0.0)
        {
            string? type = effect.damage_shield_type;
            // A null, empty or "Unknown" shield type leaves the type word out of the amount and
            // says no stat reduces the damage. Physical shields are reduced by Armor Class and
            // other types by their matching resist.
            string resistedBy = string.IsNullOrEmpty(type) || type == "Unknown" ? "Armor Class and resist stats do not reduce this shield's damage." : $"Each point of the attacker's {(type == "Physical" ? "Armor Class" : ResistStat(type))} reduces this shield's damage by {SkillText.Percent(0.0005)}, up to {SkillText.Percent(0.9)}.";
            paragraphs.Add($"Damage Shield: {SkillText.Number(Value(effect.damage_shield))}{(string.IsNullOrEmpty(type) || type == "Unknown" ? "" : " " + type.ToLowerInvariant())} damage to the attacker when a non-spell, single-target attack with a base cast range below {SkillText.Yards(1.5)} hits the wearer. This is a fixed amount, not a share of the incoming hit. Scroll skills and weapon effects triggered on hit cannot trigger it. {resistedBy} Several shields add together after their individual reductions. The total then varies at random by up to {SkillText.Percent(0.1)} in either direction, with that variation rounded up." + duration);
        }

        switch (effect.skill_type)
        {
            case "target_buff" or "area_buff":
                // The nullable comparison is false when prob_ignore_cleanse is null, so the .Value
                // read only runs for a set, positive resist. Debuffs get their cleanse wording
                // from CleanseResistance instead.
                if (effect.prob_ignore_cleanse > 0.0)
                    paragraphs.Add($"Cleanse Resist: {SkillText.Percent(effect.prob_ignore_cleanse.Value)}. A dispel's removal chance is {SkillText.Percent(1.0)} minus this buff's Cleanse Resist, adjusted by the dispel's reduction and limited to {SkillText.Percent(0.0)} to {SkillText.Percent(1.0)}.");
                break;
        }
    }

    /// <summary>
    /// Builds one Healing paragraph from up to three positive sources: flat health, health per
    /// second and percent of maximum health per second.
    /// </summary>
    private static void Healing(MonsterSkillFacts skill, string monsterName, List<string> paragraphs)
    {
        SkillEffectInput effect = skill.Effect;
        List<string> healthParts = [];
        if (Value(effect.heals_health) > 0.0)
            healthParts.Add(SkillText.Number(Value(effect.heals_health)) + " health");
        if (Value(effect.healing_per_second_bonus) > 0.0)
            healthParts.Add(SkillText.Number(Value(effect.healing_per_second_bonus)) + " health per second");
        if (Value(effect.health_percent_per_second_bonus) > 0.0)
            healthParts.Add(SkillText.Percent(Value(effect.health_percent_per_second_bonus)) + " of maximum health per second");
        string text = "Healing: Restores " + SkillText.JoinAnd(healthParts) + ".";
        // Permanent heals get no duration sentence, unlike buff paragraphs, which say "permanent".
        if (!effect.is_permanent && effect.duration_base > 0.0)
            text += " Lasts " + SkillText.Seconds(effect.duration_base) + ".";
        if (skill.HealBelowHealth is not null)
            text += $" {monsterName} uses this only below {SkillText.Percent(skill.HealBelowHealth.Value)} health.";
        // The critical-heal wording applies only to direct heal types, not to heal-over-time
        // buffs.
        if (effect.skill_type is "target_heal" or "area_heal")
        {
            text += " Critical heals restore double health, or triple in " + SkillText.Percent(0.1) + " of critical heals. The chance is the caster's Critical Strike.";
            if (effect.skill_type == "area_heal")
                text += " An area heal is critical for all recipients or none.";
        }
        paragraphs.Add(text);
    }

    /// <summary>
    /// Zero values are skipped. The sign picks the verb and the magnitude is printed, so -20 Armor
    /// Class becomes "reduces Armor Class by 20".
    /// </summary>
    private static void AddChange(List<string> changes, LinearValue? field, string stat, bool percent = false)
    {
        double value = Value(field);
        if (value != 0.0)
            changes.Add($"{(value > 0.0 ? "increases" : "reduces")} {stat} by {(percent ? SkillText.Percent(Math.Abs(value)) : SkillText.Number(Math.Abs(value)))}");
    }

    /// <summary>
    /// The percent form reads "X% of maximum mana" and the flat form "X mana". Zero adds no
    /// paragraph.
    /// </summary>
    private static void ResourceChange(List<string> paragraphs, LinearValue? field, string resource, bool percent, string duration)
    {
        double value = Value(field);
        if (value != 0.0)
            paragraphs.Add($"Resource Change: {(value > 0.0 ? "Restores" : "Removes")} {(percent ? SkillText.Percent(Math.Abs(value)) + " of " : SkillText.Number(Math.Abs(value)) + " ")}{resource} per second.{duration}");
    }

    /// <summary>
    /// Returns an empty string for non-special skills. The prefix lets Hover either inline the
    /// sentence or make it a separate paragraph.
    /// </summary>
    private static string CastBar(MonsterSkillFacts skill, string monsterName, string prefix)
    {
        if (!skill.IsSpecial)
            return "";
        return prefix + (skill.HasCastBar ? "The cast bar shows while " + monsterName + " is your target." : "The " + SkillText.Seconds(skill.Delivery.cast_time) + " cast is too short for a cast bar.");
    }

    /// <summary>
    /// The first flag that is set wins, in this order. A debuff flagged both melee and poison
    /// resolves to Armor Class. If no flag is set it returns null, which DebuffResistance reports
    /// as no resist roll.
    /// </summary>
    private static string? DebuffStat(SkillEffectInput e) => e.is_melee_debuff ? "Armor Class"
        : e.is_poison_debuff ? "Poison Resist"
        : e.is_fire_debuff ? "Fire Resist"
        : e.is_cold_debuff ? "Cold Resist"
        : e.is_disease_debuff ? "Disease Resist"
        : e.is_magic_debuff ? "Magic Resist"
        : null;

    /// <summary>
    /// Covers only the five non-physical types. Any other string throws, so Physical and Unknown
    /// must be handled by the caller.
    /// </summary>
    private static string ResistStat(string type) => type switch
    {
        "Magic" => "Magic Resist",
        "Poison" => "Poison Resist",
        "Fire" => "Fire Resist",
        "Cold" => "Cold Resist",
        "Disease" => "Disease Resist",
        _ => throw new InvalidOperationException("Unknown damage type " + type)
    };

    /// <summary>
    /// A null LinearValue, or a null base_value, reads as zero. This is what lets every "&gt; 0"
    /// and "!= 0" check treat missing fields as absent.
    /// </summary>
    private static double Value(LinearValue? value) => value?.base_value ?? 0.0;
}
