namespace PocketCompendium.Features.BossList.Model;

/// <summary>Which levels the list keeps.</summary>
public enum LevelFilter { All, NotTrivial, NearMine, Custom }

/// <summary>
/// In ListModel.Build, ThisZone is the value that skips unwatched entries outside the current zone.
/// AllZones keeps every zone.
/// </summary>
public enum ZoneFilter { ThisZone, AllZones }

/// <summary>Rows with names, levels and distances, or compact tiles of portraits and times. Stored by name.</summary>
public enum ListStyle { List, Compact }

public enum UndiscoveredFilter { Hide, Silhouette, Show }

public enum SortOrder { State, Distance, Level, Zone }

/// <summary>
/// What the panel wants shown, as the indices its toggles keep.
/// </summary>
public sealed class ListFilter
{
    /// <summary>
    /// Fabled gates every tier that is neither Boss nor Elite.
    /// </summary>
    public bool Bosses = true;
    public bool Elites = true;
    public bool Fabled = true;
    public LevelFilter Levels = LevelFilter.All;
    /// <summary>
    /// An inclusive level range, read only when Levels is Custom.
    /// </summary>
    public int From = 1;
    public int To = 100;
    /// <summary>What the Zones toggle gates: which zones get a group at all.</summary>
    public ZoneFilter Zones = ZoneFilter.ThisZone;
    /// <summary>What Discovered picked. Watched bosses are never hidden by it.</summary>
    public UndiscoveredFilter Undiscovered = UndiscoveredFilter.Hide;
    public SortOrder Sort = SortOrder.State;
}
