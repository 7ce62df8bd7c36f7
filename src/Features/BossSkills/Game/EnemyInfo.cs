using System.Collections.Generic;
using Il2Cpp;
using PocketCompendium.Core.Game;
using UnityEngine;

namespace PocketCompendium.Features.BossSkills.Game;

/// <summary>
/// Name starts empty, never null, and Icon may be absent.
/// </summary>
public sealed class TrackedSkill
{
    public int Index;
    public string Name = "";
    public Sprite? Icon;
    public float TotalCooldown;
}

public readonly struct LiveSkill(double cooldownEnd, double castTimeEnd)
{
    public readonly double CooldownEnd = cooldownEnd;
    public readonly double CastTimeEnd = castTimeEnd;
}

/// <summary>
/// Skills starts as an empty list, never null, while Monster and Portrait may be null.
/// </summary>
public sealed class EnemyInfo
{
    public uint NetId;
    public string Name = "";
    public Tier Tier;
    public Color TierColor;
    public Sprite? Portrait;
    public Monster? Monster;
    public List<TrackedSkill> Skills = [];
    // True from the first skill this monster casts while we're fighting it. Latched: the pet tags whatever it hits,
    // so "anything in combat" would keep every boss we've meleed forever.
    public bool Engaged;
}
