using Il2Cpp;

namespace PocketCompendium.Features.BossSkills.Game;

public static class LiveSkills
{
    /// <summary>The skill's cast and cooldown ends as the game syncs them; zeros for a skill with no entry.</summary>
    public static LiveSkill Of(Monster monster, int index)
    {
        var skills = monster.skills?.skills;
        if (skills == null || index >= skills.Count) return new LiveSkill(0, 0);
        var skill = skills[index];
        return new LiveSkill(skill.cooldownEnd, skill.castTimeEnd);
    }
}
