namespace PocketCompendium.Features.BossSkills.Model;

public readonly struct RowLayoutVm(float nameRightOffset, bool showCastLabel)
{
    public readonly float NameRightOffset = nameRightOffset;
    public readonly bool ShowCastLabel = showCastLabel;
}

/// <summary>
/// Where the name ends and the readout begins. The state readout lives in its own cell at the right edge; the cast
/// caption sits just left of the time, only while that cast is winding up.
/// </summary>
public static class RowLayout
{
    public static RowLayoutVm For(float stateWidth, float pad, float castWidth, bool casting)
    {
        // Offsets are negative, counted leftward from the right edge. For example, state 60 and
        // pad 8 give -68, and a 40-wide cast caption moves the name to -108.
        float timeRight = -(stateWidth + pad);
        return new RowLayoutVm(casting ? timeRight - castWidth : timeRight, casting);
    }
}
