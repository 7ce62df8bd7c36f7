/*
 * Returns indexes, not cooldowns, longest first; OrderByDescending is stable, so equal cooldowns
 * keep their input order.
 */
using System.Collections.Generic;
using System.Linq;

namespace PocketCompendium.Features.BossSkills.Model;

/// <summary>Skills of one monster, longest cooldown first.</summary>
public static class SkillOrdering
{
    public static int[] ByCooldownDesc(IReadOnlyList<float> cooldowns) =>
        Enumerable.Range(0, cooldowns.Count).OrderByDescending(index => cooldowns[index]).ToArray();
}
