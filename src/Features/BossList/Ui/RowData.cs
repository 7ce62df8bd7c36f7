using PocketCompendium.Core.Tracking;
using PocketCompendium.Features.BossList.Model;
using UnityEngine;

namespace PocketCompendium.Features.BossList.Ui;

/// <summary>What a row or a tile is drawn from.</summary>
internal struct RowData
{
    public TrackedMonster Monster;
    public ListEntry Entry;
    public bool Silhouette;
    public bool ShowDistance;
    // From the player to the monster.
    public Vector2 Offset;
    public double Now;
    public int PlayerLevel;
}
