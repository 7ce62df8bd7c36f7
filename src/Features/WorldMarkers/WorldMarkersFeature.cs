using Il2Cpp;
using PocketCompendium.Core.Features;
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Settings;
using PocketCompendium.Core.Text;
using PocketCompendium.Core.Tracking;
using PocketCompendium.Core.Ui;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PocketCompendium.Features.WorldMarkers;

/// <summary>
/// Marks the bosses of the player's own zone in the world.
///
/// A boss that is down gets a marker on its spawn point with its portrait, its name once discovered
/// and the time left on its state. Where the boss may still appear, a pie shows how much of that time
/// has run. A boss that is up and off screen gets an arrow at the edge of the screen pointing the way,
/// with its name and its distance.
/// </summary>
public sealed class WorldMarkersFeature : Feature
{
    /// <summary>
    /// Pixels: a marker stays drawn until its point is this far past the screen edge, and an arrow
    /// stands this far inside it.
    /// </summary>
    private const float EdgeMargin = 46f;

    private readonly ToggleSetting _edgeArrows;

    // One HUD subtree for everything drawn here, so toggling the whole feature is one SetActive.
    private RectTransform? _root;

    /// <summary>
    /// One entry per monster key, kept for the life of the feature so its marker and arrow are
    /// reused rather than rebuilt.
    /// </summary>
    private readonly Dictionary<string, Views> _views = new();

    public WorldMarkersFeature()
        : base("WorldMarkers", "World markers", "Marks dead monsters in your zone on their spawn points, and points to living ones that are off screen.") =>
        _edgeArrows = Settings.Toggle(
            "EdgeArrows",
            true,
            "Edge arrows",
            "Shows an arrow at the edge of the screen for each living monster in your zone that is off screen.",
            true);

    public override Sprite Icon => Icons.LocateFixed;

    public override bool UsesTracker => true;

    protected internal override void Enable()
    {
        _root = HudFactory.Rect("PC_WorldMarkers", Overlay.Markers).GetComponent<RectTransform>()!;
        HudFactory.Stretch(_root, Vector2.zero, Vector2.zero);
    }

    protected internal override void Disable()
    {
        // The views live under the root, so one destroy takes every marker and arrow the feature made.
        if (_root != null)
        {
            UnityEngine.Object.Destroy(_root.gameObject);
        }

        _root = null;
        // The views' objects went with the root, so entries left here would point at destroyed
        // objects.
        _views.Clear();
    }

    protected internal override void Update()
    {
        Tracker? tracker = Tracker.Current;
        Player? player = GameAccess.LocalPlayer;
        Camera? camera = Camera.main;
        if (camera == null && UIMap.singleton != null)
        {
            // Without a tagged main camera the world is drawn through the map's own one.
            camera = UIMap.singleton.MainCamera;
        }

        // Update depends on all of these, so the whole layer is hidden until every one holds.
        bool working = tracker is not null && tracker.Ready && !tracker.Failed && GameAccess.InWorld && player != null && camera != null;
        if (_root!.gameObject.activeSelf != working)
        {
            _root.gameObject.SetActive(working);
        }

        if (!working)
        {
            return;
        }

        // Each pass marks what it draws, and anything still unmarked at the end is hidden.
        foreach (Views views in _views.Values)
        {
            views.Used = false;
        }

        int playerZone = player!.idZone;
        Vector2 where = player.transform.position;
        Vector2 screen = new(Screen.width, Screen.height);

        foreach (TrackedMonster monster in tracker!.Monsters)
        {
            if (monster.Zone != playerZone)
            {
                continue;
            }

            TrackedState state = monster.State;

            if (state.IsUp)
            {
                if (_edgeArrows.Value)
                {
                    ShowArrow(monster, camera!, where, screen, tracker.Version);
                }

                continue;
            }

            // A boss that is neither up nor in one of these states gets no marker at all.
            if (!HasMarker(state.State))
            {
                continue;
            }

            ShowMarker(monster, camera!, tracker.Now, screen, tracker.Version);
        }

        // Anything not drawn this pass lost its marker or its location, and goes quiet rather than
        // staying at the last place it was put.
        foreach (Views views in _views.Values)
        {
            if (!views.Used)
            {
                views.Marker?.SetActive(false);
                views.Arrow?.SetActive(false);
            }
        }
    }

    private static bool HasMarker(SpawnState state) => state is SpawnState.Respawns or SpawnState.Estimated or SpawnState.Chance or SpawnState.Window or SpawnState.Due or SpawnState.Guards or SpawnState.Altar;

    private void ShowMarker(TrackedMonster monster, Camera camera, double now, Vector2 screen, int version)
    {
        // A negative z means the point lies behind the camera, and its x and y cannot be used as a
        // screen position.
        Vector3 screenPoint = camera.WorldToScreenPoint(new Vector3(monster.Where.x, monster.Where.y, 0f));
        if (screenPoint.z < 0 || screenPoint.x < -EdgeMargin || screenPoint.y < -EdgeMargin ||
            screenPoint.x > screen.x + EdgeMargin || screenPoint.y > screen.y + EdgeMargin)
        {
            return;
        }

        Views views = ViewsOf(monster.Key);
        views.Used = true;
        views.Arrow?.SetActive(false);
        views.Marker ??= new SpawnMarkerView(_root!);
        views.Marker.SetActive(true);
        // Position follows the camera every frame, and only the content below waits for a new
        // tracker version.
        views.Marker.Rect.anchoredPosition = Local(screenPoint);

        // Content is rebuilt only when the tracker version changes, or when this key last showed
        // an arrow.
        if (views.Version == version && views.ShowsMarker)
        {
            return;
        }

        views.Version = version;
        views.ShowsMarker = true;

        TrackedState state = monster.State;
        bool discovered = MonsterTooltip.Discovered(monster.Key);
        Color tint = GameAccess.TierColor(monster.Tier);
        // This is the share of the state's time still left, so 1 - 0.25 draws a pie 0.75 full.
        float remaining = StateText.Remaining(state, monster.Rules, now);

        // Only these states get a pie, and the others pass null.
        bool shrinking = state.State is SpawnState.Window or SpawnState.Respawns or SpawnState.Estimated or SpawnState.Chance;

        // A boss that has not been met reads only as a place.
        views.Marker.Set(
            GameAccess.Portrait(monster.Definition),
            tint,
            Theme.Readable(tint),
            discovered ? GameText.EntityName(monster.Key) : "???",
            StateText.Value(state, now),
            state.State == SpawnState.Window && monster.Rules.NightWindow ? Theme.Night : Color.white,
            shrinking ? 1f - remaining : null,
            unknown: !discovered);
    }

    private void ShowArrow(TrackedMonster monster, Camera camera, Vector2 player, Vector2 screen, int version)
    {
        Vector2 where = monster.Position;
        Vector3 screenPoint = camera.WorldToScreenPoint(new Vector3(where.x, where.y, 0f));
        // A point behind the camera projects mirrored through the centre, so its direction is
        // flipped.
        bool behind = screenPoint.z < 0;
        if (!behind && screenPoint.x >= 0 && screenPoint.y >= 0 && screenPoint.x <= screen.x && screenPoint.y <= screen.y)
        {
            // On screen the monster itself says everything an arrow would.
            return;
        }

        Vector2 centre = screen / 2f;
        Vector2 aim = (Vector2)screenPoint - centre;
        if (behind)
        {
            aim = -aim;
        }

        // A point at the very centre gives no direction for the arrow to point.
        if (aim.sqrMagnitude < 1f)
        {
            return;
        }

        // How far along this ray the screen's edge is, measured in the units it divides: whichever axis
        // comes to it first is the side the arrow stands on.
        Vector2 reach = centre - new Vector2(EdgeMargin, EdgeMargin);
        // The 0.001 floor keeps a purely horizontal or vertical aim from dividing by zero. For
        // example, on 1920x1080 the reach is (914, 494), and an aim of (1500, 200) gives
        // min(0.609, 2.47) = 0.609, which puts the arrow at (1874, 662) on the right edge.
        float scale = Mathf.Min(reach.x / Mathf.Max(0.001f, Mathf.Abs(aim.x)), reach.y / Mathf.Max(0.001f, Mathf.Abs(aim.y)));
        Vector2 onScreen = centre + (aim * scale);

        Views views = ViewsOf(monster.Key);
        views.Used = true;
        views.Marker?.SetActive(false);
        views.Arrow ??= new EdgeArrowView(_root!);
        views.Arrow.SetActive(true);
        views.Arrow.Rect.anchoredPosition = Local(onScreen);

        // The arrow is told whether it stands on the left half of the screen.
        views.Arrow.Aim(Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg, onScreen.x < centre.x);

        // Same cache as the marker. ShowsMarker false means the arrow's content is current.
        if (views.Version == version && !views.ShowsMarker)
        {
            return;
        }

        views.Version = version;
        views.ShowsMarker = false;

        bool discovered = MonsterTooltip.Discovered(monster.Key);
        Color tint = GameAccess.TierColor(monster.Tier);
        float range = Vector2.Distance(player, where);
        views.Arrow.Show(
            GameAccess.Portrait(monster.Definition),
            tint,
            Theme.Readable(tint),
            discovered ? GameText.EntityName(monster.Key) : "???",
            $"Up · {Mathf.RoundToInt(range)} yd",
            unknown: !discovered);
    }

    /// <summary>
    /// Converts a screen point into the marker layer's own coordinates.
    /// </summary>
    private Vector2 Local(Vector2 screenPoint)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(Overlay.Markers, screenPoint, null, out Vector2 local);
        return local;
    }

    /// <summary>
    /// Creates the entry on first use. Entries are only dropped by Disable.
    /// </summary>
    private Views ViewsOf(string key)
    {
        if (!_views.TryGetValue(key, out Views? views))
        {
            views = new Views();
            _views[key] = views;
        }

        return views;
    }

    /// <summary>
    /// Per monster key. Marker and Arrow are made on demand, and each draw hides the other, so only
    /// one shows at a time.
    /// </summary>
    private sealed class Views
    {
        public SpawnMarkerView? Marker;
        public EdgeArrowView? Arrow;
        public bool Used;
        public bool ShowsMarker;
        /// <summary>
        /// -1 makes sure the first draw fills the content.
        /// </summary>
        public int Version = -1;
    }
}
