// Stand-in for the game's skills (Il2Cpp): skill assets whose numbers grow by level, in the kinds the
// monsters cast, with plain fields the host fills in.
using UnityEngine;

namespace Il2Cpp
{
    public class LinearInt
    {
        public int baseValue;
        public int bonusPerLevel;
        public int Get(int level) => baseValue + bonusPerLevel * (level - 1);
    }

    public class LinearFloat
    {
        public float baseValue;
        public float bonusPerLevel;
        public float Get(int level) => baseValue + bonusPerLevel * (level - 1);
    }

    public class ScriptableSkill : ScriptableObject
    {
        public Sprite image;
        public bool learnDefault = true;
        public LinearFloat castTime = new();
        public LinearFloat cooldown = new();
        public LinearFloat castRange = new();
        public string LocalizedDisplayName() => name;
    }

    public class DamageSkill : ScriptableSkill
    {
        public LinearInt damage = new();
        public string damageType = "Physical";
        public bool manaburn;
        public LinearFloat stunChance = new();
        public LinearFloat stunTime = new();
        public LinearFloat fearChance = new();
        public LinearFloat fearTime = new();
        public LinearFloat knockbackChance = new();
        public float knockbackDistance;
        public LinearFloat lifetap = new();
    }

    public class TargetDamageSkill : DamageSkill { }

    public class AreaDamageSkill : DamageSkill
    {
        public bool randomTarget;
    }

    public class FrontalDamageSkill : DamageSkill
    {
        public bool projectiles;
        public bool homing;
    }

    public class GroundZonesSkill : DamageSkill
    {
        public int randomZones;
        public int targetZones;
        public float zoneDiameter;
        public float warningTime;
    }

    public class BuffSkill : ScriptableSkill
    {
        public LinearFloat buffTime = new();
        public bool permanent;
        public float cleanseResist;
        public LinearFloat speedBonus = new();
        public LinearFloat healthMaxBonus = new();
        public LinearFloat damageBonus = new();
        public LinearFloat defenseBonus = new();
        public LinearFloat magicResistBonus = new();
        public LinearFloat hasteBonus = new();
        // Negative for damage over time.
        public LinearFloat healingPerSecondBonus = new();
        public string damageOverTimeType;
        public bool blindness;
    }

    public class TargetBuffSkill : BuffSkill { }

    public class AreaBuffSkill : BuffSkill { }

    public class PassiveSkill : BuffSkill
    {
        // Above 0, the monster enrages below this share of its health.
        public float enrageBelowHealth;
    }

    public class DebuffSkill : BuffSkill
    {
        public bool dispel;
        public bool magicDebuff;
        public bool poisonDebuff;
        public bool fireDebuff;
        public bool coldDebuff;
        public bool diseaseDebuff;
        public bool meleeDebuff;
    }

    public class TargetDebuffSkill : DebuffSkill { }

    public class AreaDebuffSkill : DebuffSkill { }

    public class HealSkill : ScriptableSkill
    {
        public LinearInt healsHealth = new();
        // Above 0, the monster heals only below this share of its health.
        public float belowHealth;
    }

    public class TargetHealSkill : HealSkill { }

    public class AreaHealSkill : HealSkill { }

    public class SummonSkill : ScriptableSkill
    {
        public Monster monster;
        public int countPerCast;
        public int summonLevel;
        public int maxActive;
    }

    public class SummonTargetSkill : ScriptableSkill
    {
        public float minDistance;
        public float maxDistance;
    }
}
