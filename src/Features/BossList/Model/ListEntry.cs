using PocketCompendium.Core.Game;
using PocketCompendium.Core.Tracking;

namespace PocketCompendium.Features.BossList.Model;

/// <summary>What the list filters and sorts one tracked monster by.</summary>
public struct ListEntry
{
    public string Key;
    public int Zone;
    public Tier Tier;
    public int Level;
    public TrackedState State;
    public bool Watched;
    public bool Discovered;
    // NaN while the monster is in another zone.
    public float Distance;
}
