using PocketCompendium.Core.Features;
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Tracking;
using PocketCompendium.Core.Ui;
using PocketCompendium.Features.BossList.Ui;
using UnityEngine;

namespace PocketCompendium.Features.BossList;

/// <summary>
/// The bosses, elites and fabled monsters in your zone, and when each one spawns. The tracker names them and knows
/// when they spawn; this draws it.
/// </summary>
public sealed class BossListFeature : Feature
{
    readonly BossListSettings _settings;
    BossListPanel? _panel;
    float _shownWidth, _shownHeight;
    bool _settingsChanged;
    int _shownVersion = -1;
    // The watchlist is not part of the tracker's version, so its own count goes here. Without it a "Watch" would not
    // show until some other change forced a rebuild.
    int _shownWatchlist = -1;

    public BossListFeature()
        : base("BossList", "Boss list", "Lists the bosses, elites and fabled monsters in your zone, plus the ones you watch, and when they spawn.")
    {
        _settings = new BossListSettings(Settings);
        // Only a flag is set here, and the rebuild waits for Update. Several changes in one frame
        // cost a single rebuild.
        Settings.Changed += () => _settingsChanged = true;
    }

    public override Sprite? Icon => Icons.LayoutList;
    public override bool UsesTracker => true;

    protected internal override void Enable()
    {
        _panel = new BossListPanel(_settings, this);
        // The version is forgotten, so the next Update fills the panel instead of trusting an old
        // match.
        _shownVersion = -1;
    }

    protected internal override void Disable()
    {
        _panel?.Destroy();
        // Cleared so that a later Enable builds a fresh panel. Update assumes Enable ran first and
        // _panel is set.
        _panel = null;
    }

    protected internal override void Update()
    {
        Tracker? tracker = Tracker.Current;
        Watchlist? watchlist = Watchlist.Current;
        if (tracker == null || !tracker.Ready || tracker.Failed || !GameAccess.InWorld || GameAccess.LocalPlayer == null)
        {
            // Hidden, not destroyed, so the same panel is reused once the world is back.
            if (_panel!.Exists) _panel.SetVisible(false);
            return;
        }

        if (!_panel!.Exists)
        {
            _panel.Create();
            _shownVersion = -1;
        }

        _panel.SetVisible(true);

        // Read the input first, on every frame: a collapse click has to land on the frame it happens, not after the
        // panel has been rebuilt for some other reason. When the input changed anything, the panel is rebuilt now.
        _panel.UpdateInput(watchlist, out bool inputChanged);

        // Size is compared directly, so a resize rebuilds even when no setting change was
        // reported.
        float width = _settings.Panel.Width, maxHeight = _settings.Panel.MaxHeight;
        if (inputChanged || _settingsChanged || tracker.Version != _shownVersion || watchlist.Version != _shownWatchlist || width != _shownWidth || maxHeight != _shownHeight)
        {
            _panel.Rebuild(tracker, watchlist);
            _shownVersion = tracker.Version;
            _shownWatchlist = watchlist.Version;
            _shownWidth = width;
            _shownHeight = maxHeight;
            _settingsChanged = false;
        }
    }

    protected internal override void OnSceneUnloaded(string sceneName)
    {
        // Only leaving the world scene hides the panel, and the next Update in the world shows it
        // again.
        if (sceneName == "World") _panel?.SetVisible(false);
    }
}
