/*
 * Calls the bestiary page rules directly, with no ModRun and so no running game: loot grid sizing,
 * which inventory arms a fatecharm and what it does to drop chances, skill hover text and the
 * skills summary, and reading a skill's facts at a monster's level. Each test builds plain game
 * objects or skill inputs and checks the returned values.
 */
using Il2Cpp;
using PocketCompendium.Features.BestiaryPages.Game;
using PocketCompendium.Features.BestiaryPages.Model;
using PocketCompendium.Features.BestiaryPages.Skills;
using PocketCompendium.Features.BestiaryPages.Ui;
using Xunit;

namespace PocketCompendium.Tests;

public class LootGridLayoutTests
{
    [Fact]
    public void TheGamesCellStaysWhileItHoldsEverythingAndShrinksNoFurtherThanTheMinimum()
    {
        // Six cells of 56 px with 8 px gaps take 6 × 56 + 5 × 8 = 376, which is exactly the width,
        // so the game's cell stays.
        Assert.Equal(new LootGridLayout.Layout(56f, 6, 6), LootGridLayout.For(6, 376f, 56f, 8f, 8f));
        Assert.Equal(new LootGridLayout.Layout(40f, 8, 8), LootGridLayout.For(8, 376f, 56f, 8f, 8f));
        // Twelve cells would need 24 px cells, below the 32 px floor, so the cell stops at 32 and
        // nine fit in a row: 9 × 32 + 8 × 8 = 352.
        Assert.Equal(new LootGridLayout.Layout(32f, 9, 9), LootGridLayout.For(12, 376f, 56f, 8f, 8f));
        // Scale is the new cell over the game's cell: 40 / 56 ≈ 0.714.
        Assert.Equal(40f / 56f, LootGridLayout.For(8, 376f, 56f, 8f, 8f).Scale);
    }
}

public class FatecharmTests
{
    private static readonly ScriptableItem Charm = new() { name = "Crypt Charm" };

    [Fact]
    public void OnlyTheMainInventoryArmsTheCharm()
    {
        var player = new Player();
        player.backpack.Add(new ItemSlot { item = Charm });
        // The backpack does not count, and neither does a main-inventory slot holding zero.
        Assert.False(Fatecharm.Carries(player, Charm));
        player.inventory.Add(new ItemSlot { item = Charm, amount = 0 });
        Assert.False(Fatecharm.Carries(player, Charm));
        player.inventory.Add(new ItemSlot { item = Charm });
        Assert.True(Fatecharm.Carries(player, Charm));
        Assert.False(Fatecharm.Carries(player, null));
    }

    [Fact]
    public void TheCharmRaisesOnlyTheDropsTiedToIt()
    {
        var tied = new ItemDropChance { probability = 0.05f, probabilityFatecharm = 0.5f };
        var plain = new ItemDropChance { probability = 0.5f };
        // A tied drop gives 0.5 with the charm and 0.05 without; the plain drop has no fatecharm
        // chance, so it keeps 0.5 even with the charm.
        Assert.Equal((0.5f, 0.05f, 0.5f), (Fatecharm.Chance(tied, true), Fatecharm.Chance(tied, false), Fatecharm.Chance(plain, true)));
        var boss = new Monster();
        boss.dropChances.Add(plain);
        // RaisesAny turns true only once a drop with a fatecharm chance is present.
        Assert.False(Fatecharm.RaisesAny(boss));
        boss.dropChances.Add(tied);
        Assert.True(Fatecharm.RaisesAny(boss));
    }
}

public class SkillTextTests
{
    /// <summary>
    /// Every hover test uses a single-target skill with a reach of 5.
    /// </summary>
    private static MonsterSkillFacts Facts(SkillEffectInput effect) => new() { Effect = effect, Shape = SkillShape.Target, Reach = 5 };

    [Fact]
    public void ASummonWithNoCountWritesNoSummonParagraph()
    {
        var effect = new SkillEffectInput { skill_type = "summon_monsters", summoned_monster_name = "Imp", summoned_monster_level = 10, max_active_summons = 3 };
        // While summon_count_per_cast is unset, no summon paragraph is written; setting it to -1
        // gives one summon per player or mercenary on the aggro list.
        Assert.DoesNotContain("Summons:", SkillCardDetails.Hover(Facts(effect), "Call", "Lich"));
        effect.summon_count_per_cast = -1;
        Assert.Contains("Summons: Summons 1 Imp per player or mercenary on its aggro list at level 10, up to 3 active at once.",
            SkillCardDetails.Hover(Facts(effect), "Call", "Lich"));
    }

    [Fact]
    public void DebuffsSayTheirResistAndCleanseAndHitsTheirMitigation()
    {
        var curse = Facts(new SkillEffectInput { skill_type = "target_debuff", is_poison_debuff = true, prob_ignore_cleanse = 1.0 });
        var text = SkillCardDetails.Hover(curse, "Curse", "Lich");
        Assert.Contains("Each point of the target's Poison Resist adds 0.05% to its chance to resist this debuff.", text);
        Assert.Contains("Cleanse Resist: This debuff cannot be cleansed.", text);
        // An empty damage over time type and healing per second of -20 read as 20 magic damage per
        // second.
        var rot = Facts(new SkillEffectInput { skill_type = "target_debuff", damage_over_time_type = "", healing_per_second_bonus = new LinearValue(-20, 0) });
        Assert.Contains("Damage over Time: 20 magic damage per second. Each point of the target's Magic Resist", SkillCardDetails.Hover(rot, "Rot", "Lich"));

        var hit = Facts(new SkillEffectInput { skill_type = "target_damage", damage_type = "Fire" });
        hit.Damage = 1800;
        // The damage is written with a thousands separator, 1800 becoming 1,800.
        Assert.Contains("Skill Damage: 1,800 fire. Each point of your Fire Resist removes 0.05% of it, up to 90%", SkillCardDetails.Hover(hit, "Burn", "Lich"));
    }

    [Fact]
    public void TheSummaryKeepsTheHardestHitOfEachTypeAndTheWorstOfEachThreat()
    {
        var bolt = new MonsterSkillFacts { Damage = 100 };
        var smash = new MonsterSkillFacts { Damage = 400, Controls = { new ControlEffect { Kind = SkillThreatKind.Stun, Chance = 0.1 } } };
        var slam = new MonsterSkillFacts { Damage = 300, Controls = { new ControlEffect { Kind = SkillThreatKind.Stun, Chance = 0.3 } } };
        // None of the three sets a damage type, so all count as Physical. The summary keeps the
        // hardest hit, 400, and the worst stun, slam's 30%, even though smash hits harder.
        var summary = new MonsterSkillSummary([bolt, smash, slam]);
        Assert.Equal(new KeyValuePair<string, double>("Physical", 400), Assert.Single(summary.DamageTypes));
        Assert.Equal("Stun 30%", SkillCardText.Threats(summary));
        // A summary with no control effects gives an empty threat text.
        Assert.Equal("", SkillCardText.Threats(new MonsterSkillSummary([bolt])));
    }

    [Fact]
    public void TheExtractorReadsTheSkillAtTheMonstersLevel()
    {
        var nova = new AreaDamageSkill { damageType = "Cold" };
        nova.damage.baseValue = 100;
        nova.damage.bonusPerLevel = 10;
        nova.castTime.baseValue = 0.5f;
        // Expects 140 as the skill's damage read at its level from base 100 plus 10 per level,
        // with the third argument's 70 added on top. The typeless hit below takes the second
        // argument's 50 instead.
        var facts = SkillEffectExtractor.From(nova, 50, 70, 5, 2);
        Assert.Equal((140.0 + 70, SkillShape.AroundCaster, "area_damage", true, false),
            (facts.Damage, facts.Shape, facts.Effect.skill_type, facts.IsSpecial, facts.HasCastBar));
        // A passive skill does not count as special.
        Assert.False(SkillEffectExtractor.From(new PassiveSkill(), 50, 70, 1, 3).IsSpecial);
        // A hit with no damage type is physical, as its card says.
        Assert.Equal(50.0, SkillEffectExtractor.From(new TargetDamageSkill { damageType = "" }, 50, 70, 1, 1).Damage);
    }
}
