/*
 * An immutable bundle of one gate's status, its provenance and three times, each fixed at
 * construction.
 */
namespace PocketCompendium.Features.BossSkills.Model;

public readonly struct GateVm(GateStatus status, GateProvenance provenance, double readyAt, double lockStart, double latestAt)
{
    public readonly GateStatus Status = status;
    public readonly GateProvenance Provenance = provenance;
    public readonly double ReadyAt = readyAt;
    public readonly double LockStart = lockStart;
    public readonly double LatestAt = latestAt;
}
