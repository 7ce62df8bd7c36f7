namespace PocketCompendium.Features.BossSkills.Model;

/// <summary>
/// The Bosses feature's whole reason to exist: tracking a trash mob's timers is noise.
/// </summary>
public static class RelevanceFilter
{
    /// <summary>
    /// The tier alone, whether or not the monster will stay in view - so the panel header can say what is about to
    /// be shown. <c>ShouldTrack</c> is this plus a live, engaged body and a skill list.
    /// </summary>
    public static bool IsTrackedTier(bool isBoss, bool isElite, bool isFabled) => isBoss || isElite || isFabled;

    /// <summary>
    /// Every test must pass. A dead monster, one we are not engaged with, or one with zero
    /// trackable skills stays off the panel whatever its tier. Any one of the three tier flags is
    /// enough for the tier test.
    /// </summary>
    public static bool ShouldTrack(bool isBoss, bool isElite, bool isFabled, bool alive, bool engagedByMe, int trackableSkillCount) =>
        alive && engagedByMe && trackableSkillCount > 0 && IsTrackedTier(isBoss, isElite, isFabled);

    /// <summary>
    /// <c>ShouldTrack</c> with the engagement test left out. It decides which monster the mouse is on - and that is
    /// before the monster is engaged: whether it is engaged is what the panel shows. Left in, the
    /// header waits for the first hit.
    /// </summary>
    public static bool ShouldPreviewTarget(bool isBoss, bool isElite, bool isFabled, bool alive, int trackableSkillCount) =>
        alive && trackableSkillCount > 0 && IsTrackedTier(isBoss, isElite, isFabled);
}
