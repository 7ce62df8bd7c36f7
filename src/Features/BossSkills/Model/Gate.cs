namespace PocketCompendium.Features.BossSkills.Model;

public enum GateStatus
{
    Ready,
    // Winding up: it lands at ReadyAt.
    Casting,
    // On cooldown until ReadyAt.
    Cooling,
    // Ready, but the monster is busy with another cast: it may come from ReadyAt to LatestAt.
    Window,
    // Held by a stun from LockStart until LatestAt, which more stuns push later.
    Locked,
}

public enum GateProvenance
{
    // Against the server clock as the server sent it.
    Exact,
    // The clock offset has not arrived yet, so every time is this machine's guess.
    Estimated,
}

/// <summary>When one skill can next go off, from its cast and cooldown ends and what holds the monster.</summary>
public static class Gates
{
    public static GateVm For(double castTimeEnd, double cooldownEnd, double stunTimeEnd, double otherCastEnd,
        double castTime, double now, GateProvenance provenance)
    {
        if (castTimeEnd > now)
            return new GateVm(GateStatus.Casting, provenance, castTimeEnd, 0, castTimeEnd);
        // A stun matters only while it outlasts the cooldown.
        if (stunTimeEnd > now && stunTimeEnd > cooldownEnd)
            return new GateVm(GateStatus.Locked, provenance, stunTimeEnd, now, stunTimeEnd);
        if (cooldownEnd > now)
            return new GateVm(GateStatus.Cooling, provenance, cooldownEnd, 0, cooldownEnd);
        if (otherCastEnd > now)
            return new GateVm(GateStatus.Window, provenance, otherCastEnd, 0, otherCastEnd + castTime);
        return new GateVm(GateStatus.Ready, provenance, now, 0, now);
    }

    /// <summary>What the row's readout says, as Readout writes it.</summary>
    public static string Text(in GateVm gate, double now) => gate.Status switch
    {
        GateStatus.Ready => "Ready",
        GateStatus.Window => Readout.Span(gate.ReadyAt - now, gate.LatestAt - now, gate.Provenance == GateProvenance.Estimated),
        GateStatus.Locked => Readout.UpTo(gate.LatestAt - now, gate.Provenance == GateProvenance.Estimated),
        _ => Readout.Seconds(gate.ReadyAt - now),
    };
}
