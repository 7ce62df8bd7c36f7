/*
 * Builds a HUD panel that lists tracked monsters from a Tracker, either as zone-grouped rows with
 * headers and "more" lines or as a compact grid of tiles. Rebuild turns each tracked monster into
 * a ListEntry, keeps _entries and _monsters index-aligned, and lets ListModel.Build fill _groups
 * with indexes into both lists. It then reuses pooled views, hides the unused ones and calls
 * Layout to size the header, viewport, footer and host. UpdateInput runs the header buttons,
 * watchlist toggling, bestiary opening and scrolling, and reports through changed. Create must run
 * before Rebuild, because Rebuild writes to labels and views that Create builds.
 */
using System;
using System.Collections.Generic;
using Il2CppTMPro;
using MelonLoader;
using PocketCompendium.Core.Features;
using PocketCompendium.Core.Text;
using PocketCompendium.Core.Tracking;
using PocketCompendium.Core.Ui;
using PocketCompendium.Features.BestiaryPages;
using PocketCompendium.Features.BossList.Model;
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Features.BossList.Ui;

/// <summary>
/// Owns the panel's view pools, which survive between rebuilds and are only cleared by Destroy.
/// </summary>
internal sealed class BossListPanel
{
    const float AccentHeight = 2f;
    const float BarHeight = 30f;
    /// <summary>
    /// 2 + 30 = 32 pixels: the gold accent strip plus the bar that holds the title and the buttons.
    /// </summary>
    const float HeaderHeight = AccentHeight + BarHeight;
    const float ControlSize = 22f;
    const float ControlIconSize = 15f;

    const float TilePad = 6f;
    const float TileGap = 6f;
    const float EmptyHeight = 40f;
    /// <summary>
    /// Pixels moved per unit of mouse-wheel scroll.
    /// </summary>
    const float ScrollStep = 46f;

    /// <summary>
    /// Lower bound for the compact panel's width, and also its width when no tiles are shown.
    /// </summary>
    const float CompactMinWidth = 210f;
    static readonly Color PanelEdge = new(1f, 1f, 1f, 0.07f);

    readonly BossListSettings _settings;
    readonly Feature _feature;

    Image _background;
    RectTransform _header;
    Label _title;
    Label _count;
    Image _chip;
    Label _chipText;
    IconButton _settingsButton;
    IconButton _styleButton;
    IconButton _lockButton;
    Il2Cpp.UIShowToolTip _styleTooltip;
    Il2Cpp.UIShowToolTip _lockTooltip;
    RectTransform _viewport;
    RectTransform _content;
    Label _empty;
    Label _footer;

    /// <summary>
    /// Height of everything placed in _content, set by Rebuild and read by Layout and scrolling.
    /// </summary>
    float _contentHeight;
    float _viewportHeight;
    /// <summary>
    /// Upward offset of _content inside the viewport, kept between 0 and _contentHeight minus
    /// _viewportHeight.
    /// </summary>
    float _scroll;
    bool _compact;
    bool _exact;

    readonly ListFilter _filter = new();
    /// <summary>
    /// _entries and _monsters share indexes: entry i describes monster i, and group rows store
    /// these indexes.
    /// </summary>
    readonly List<ListEntry> _entries = new();
    readonly List<TrackedMonster> _monsters = new();
    readonly List<ListGroup> _groups = new();
    readonly List<RowView> _rows = new();
    readonly List<GroupHeaderView> _headers = new();
    readonly List<MoreLineView> _mores = new();
    readonly List<TileView> _tiles = new();
    /// <summary>
    /// Only the header is registered, so the panel can be dragged by its header alone.
    /// </summary>
    readonly List<RectTransform> _dragHandles = new();

    public BossListPanel(BossListSettings settings, Feature feature)
    {
        _settings = settings;
        _feature = feature;
    }

    PanelHost Host => _settings.Panel;

    public bool Exists => Host.Exists;

    /// <summary>
    /// Returns early when the host already exists, so repeated calls do not build a second set of
    /// children.
    /// </summary>
    public void Create()
    {
        if (Host.Exists)
        {
            return;
        }

        Host.Create();

        _background = HudFactory.Box("background", Host.Rect, Theme.Panel);
        HudFactory.Stretch(_background, Vector2.zero, Vector2.zero);
        HudFactory.Frame(_background.transform, PanelEdge);

        _viewport = HudFactory.Rect("viewport", Host.Rect).GetComponent<RectTransform>();
        _viewport.gameObject.AddComponent<RectMask2D>();
        _content = HudFactory.Rect("content", _viewport).GetComponent<RectTransform>();
        // Top-left anchor and pivot mean a positive anchoredPosition.y moves the content up, which
        // is how _scroll scrolls it.
        _content.anchorMin = _content.anchorMax = new Vector2(0f, 1f);
        _content.pivot = new Vector2(0f, 1f);

        _empty = HudFactory.Label("empty", _content, 12.5f, Theme.Dim, Align.Center);
        _footer = HudFactory.Label("footer", Host.Rect, 11.5f, Theme.Dim, Align.Left);
        _footer.Text.enableWordWrapping = true;
        _footer.Value = "~ marks an estimate. This server does not send respawn times.";

        BuildHeader(Host.Rect);

        // Cleared first so that a Create after a Destroy still leaves exactly one handle.
        _dragHandles.Clear();
        _dragHandles.Add(_header);
    }

    /// <summary>
    /// The pools are emptied along with the host's objects, so the next Rebuild creates fresh
    /// views.
    /// </summary>
    public void Destroy()
    {
        Host.Destroy();
        _rows.Clear();
        _headers.Clear();
        _mores.Clear();
        _tiles.Clear();
        _dragHandles.Clear();
    }

    public void SetVisible(bool visible)
    {
        Host.SetVisible(visible);
    }

    /// <summary>
    /// Does nothing while there is no local player, so the previous layout stays on screen.
    /// </summary>
    public void Rebuild(Tracker tracker, Watchlist watchlist)
    {
        var player = Il2Cpp.Player.localPlayer;
        if (player == null)
        {
            return;
        }

        _settings.Fill(_filter);
        _compact = _settings.Style.Value == ListStyle.Compact;
        _exact = tracker.Exact;
        var playerLevel = player.level.current;
        var zone = player.idZone;
        Vector2 position = player.transform.position;
        var direction = _settings.Direction.Value;

        _entries.Clear();
        _monsters.Clear();
        foreach (var monster in tracker.Monsters)
        {
            // Distance is only measured within the player's zone; monsters in other zones get NaN.
            var here = monster.Zone == zone;
            _entries.Add(new ListEntry
            {
                Key = monster.Key,
                Zone = monster.Zone,
                Tier = monster.Tier,
                Level = monster.Level,
                State = monster.State,
                Watched = watchlist.Contains(monster.Key),
                Discovered = MonsterTooltip.Discovered(monster.Key),
                Distance = here ? Vector2.Distance(position, monster.Position) : float.NaN
            });
            // Added at the same index as its entry, which is what Data relies on.
            _monsters.Add(monster);
        }

        ListModel.Build(_entries, _filter, playerLevel, zone, _groups);

        var width = Host.Width;
        var up = 0;
        var shown = 0;
        var headers = 0;
        var mores = 0;
        var y = 0f;
        // Fits n tiles when 2*TilePad + n*Size + (n-1)*TileGap <= width; adding one TileGap to the
        // width cancels the missing trailing gap. It never drops below one column, even on a very
        // narrow panel.
        var columns = Mathf.Max(1, Mathf.FloorToInt((width - 2f * TilePad + TileGap) / (TileView.Size + TileGap)));

        foreach (var group in _groups)
        {
            if (!_compact)
            {
                // Post-increment: the header takes the current count as its pool index, and the
                // count then moves on for the Hide call below.
                var header = Pooled(_headers, headers++, () => new GroupHeaderView(_content));
                header.Set(GameText.ZoneName("", group.Zone), ListModel.CountText(group, _filter.Zones), !group.Current, width);
                HudFactory.TopLeft(header.Rect, 0f, y, width, GroupHeaderView.Height);
                y += GroupHeaderView.Height;
            }

            // Marks the first row of each group so the row can draw it differently.
            var first = true;
            foreach (var index in group.Rows)
            {
                var data = Data(index, tracker.Now, playerLevel, position, zone, direction);
                var watched = _entries[index].Watched;
                // The distance is passed as null when distances are not shown for this monster.
                var tooltip = MonsterTooltip.Build(data.Monster, tracker.Now, !data.Silhouette, watched, data.ShowDistance ? data.Offset.magnitude : null, data.Offset);
                if (data.Monster.State.IsUp)
                {
                    up++;
                }

                if (_compact)
                {
                    var tile = Pooled(_tiles, shown, () => new TileView(_content));
                    tile.Set(in data, watched);
                    tile.SetTooltip(tooltip);
                    // shown counts across every group, so tiles flow in one grid with no group
                    // breaks. Example: with 3 columns, tile 4 goes to column 1 of row 1, x = 6 +
                    // 1*(Size+6).
                    HudFactory.TopLeft(tile.Rect, TilePad + shown % columns * (TileView.Size + TileGap), TilePad + shown / columns * (TileView.Size + TileGap), TileView.Size, TileView.Size);
                }
                else
                {
                    var row = Pooled(_rows, shown, () => new RowView(_content));
                    row.Set(in data, width, first, watched);
                    row.SetTooltip(tooltip);
                    HudFactory.TopLeft(row.Rect, 0f, y, width, RowView.Height);
                    y += RowView.Height;
                }

                shown++;
                first = false;
            }

            // "More" lines exist only in list mode and only for groups that report hidden rows.
            if (!_compact && group.Hidden > 0)
            {
                var more = Pooled(_mores, mores++, () => new MoreLineView(_content));
                more.Set(group.HiddenText, width);
                HudFactory.TopLeft(more.Rect, 0f, y, width, MoreLineView.Height);
                y += MoreLineView.Height;
            }
        }

        // Deactivates every pooled view past the used count; in compact mode all rows are hidden,
        // and in list mode all tiles are.
        Hide(_headers, headers, header => header.SetActive(false));
        Hide(_mores, mores, more => more.SetActive(false));
        Hide(_rows, _compact ? 0 : shown, row => row.SetActive(false));
        Hide(_tiles, _compact ? shown : 0, tile => tile.SetActive(false));

        var contentWidth = width;
        if (_compact && shown > 0)
        {
            // Ceiling division: 7 tiles in 3 columns gives (7+2)/3 = 3 rows.
            var tileRows = (shown + columns - 1) / columns;
            var usedColumns = Mathf.Min(columns, shown);
            y = 2f * TilePad + tileRows * TileView.Size + (tileRows - 1) * TileGap;
            // Fits the width to the columns actually used, so 2 tiles in a 5-column grid do not
            // leave empty space, but never narrower than CompactMinWidth.
            contentWidth = Mathf.Max(CompactMinWidth, 2f * TilePad + usedColumns * TileView.Size + (usedColumns - 1) * TileGap);
        }
        else if (_compact)
        {
            contentWidth = CompactMinWidth;
        }

        // The message appears only when there are no groups at all; groups with no shown rows do
        // not trigger it.
        var empty = shown == 0 && _groups.Count == 0;
        _empty.SetActive(empty);
        if (empty)
        {
            _empty.Value = _compact ? "None here" : "No bosses, elites or fabled monsters here.";
            HudFactory.TopLeft(_empty.Rect, 8f, 0f, contentWidth - 16f, EmptyHeight);
            y = EmptyHeight;
        }

        _contentHeight = y;
        // The header counter stays blank when no tracked monster is up.
        _count.Value = up > 0 ? up + " up" : "";
        Layout(contentWidth);
    }

    /// <summary>
    /// changed becomes true when the style or the watchlist is changed here.
    /// </summary>
    public void UpdateInput(Watchlist watchlist, out bool changed)
    {
        changed = false;
        if (!Host.Exists)
        {
            return;
        }

        Host.UpdateGrip();
        var hovered = Pointer.Over(Host.Rect) || Pointer.Over(_header);
        if (_compact)
        {
            // In compact mode the header appears only while the pointer is over the panel or the
            // panel is being moved.
            SetHeaderShown(hovered || Host.Moving);
        }

        UpdateLockLook();

        // The buttons are polled only while the header is active, so a hidden compact header takes
        // no clicks.
        if (_header.gameObject.activeSelf)
        {
            if (_settingsButton.Update())
            {
                SettingsWindow.Current?.Open(_feature);
            }

            if (_styleButton.Update())
            {
                _settings.Style.Value = _compact ? ListStyle.List : ListStyle.Compact;
                changed = true;
            }

            if (_lockButton.Update())
            {
                // While every panel is locked, this button opens the Layout settings instead of
                // toggling this panel's own lock.
                if (PanelHost.LockAll())
                {
                    SettingsWindow.Current?.OpenLayout();
                }
                else
                {
                    Host.Locked = !Host.Locked;
                }
            }
        }

        var overList = Pointer.Over(_viewport);
        TrackedMonster clicked = null;
        if (_compact)
        {
            foreach (var tile in _tiles)
            {
                // The && skips UpdateHover for views that hold no monster.
                var tileHovered = tile.Monster != null && tile.UpdateHover();
                // The pointer must also be over the viewport, so parts of a row scrolled outside
                // the mask do not register clicks. If several views match, the last one wins.
                if (tileHovered && overList && Pointer.Clicked(tile.Rect))
                {
                    clicked = tile.Monster;
                }
            }
        }
        else
        {
            foreach (var row in _rows)
            {
                var rowHovered = row.Monster != null && row.UpdateHover();
                if (rowHovered && overList && Pointer.Clicked(row.Rect))
                {
                    clicked = row.Monster;
                }
            }
        }

        if (clicked != null)
        {
            // Shift-click opens the monster's bestiary page and leaves the watchlist untouched.
            if (Pointer.Shift)
            {
                BestiaryPageOpener.Open(clicked.Definition);
            }
            else
            {
                watchlist.Toggle(clicked.Key);
                changed = true;
            }
        }

        if (overList && Pointer.Scroll != 0f && _contentHeight > _viewportHeight)
        {
            // A positive wheel value lowers _scroll and moves the list back toward its top.
            // Example: one notch moves 46 pixels, clamped to the range 0 to contentHeight minus
            // viewportHeight.
            _scroll = Mathf.Clamp(_scroll - Pointer.Scroll * ScrollStep, 0f, _contentHeight - _viewportHeight);
            _content.anchoredPosition = new Vector2(0f, _scroll);
        }

        // Runs after the header and list input, with the header as the only drag handle.
        Host.Update(_dragHandles);
    }

    void BuildHeader(RectTransform root)
    {
        var header = HudFactory.Box("header", root, Theme.Header);
        _header = header.rectTransform;
        _header.anchorMin = _header.anchorMax = new Vector2(0f, 1f);
        _header.pivot = new Vector2(0f, 1f);
        header.raycastTarget = true;

        var accent = HudFactory.Tinted("accent", _header, Shapes.Fade, Theme.Gold);
        accent.type = Image.Type.Simple;
        accent.preserveAspect = false;
        // A 2-pixel gold strip along the top edge of the header.
        HudFactory.Place(accent, new(0f, 1f), new(1f, 1f), new(0f, -AccentHeight), Vector2.zero);
        // A 1-pixel line along the bottom edge of the header.
        HudFactory.Place(HudFactory.Box("line", _header, Theme.Line), new(0f, 0f), new(1f, 0f), Vector2.zero, new(0f, 1f));

        _title = HudFactory.Label("title", _header, 14f, Theme.Gold, Align.Left, bold: true);
        _title.Value = "Bosses";
        _count = HudFactory.Label("count", _header, 12f, Theme.Muted, Align.Left);

        _chip = HudFactory.Sliced("chip", _header, Shapes.Rounded, Theme.ReadyBg, 1.4f);
        HudFactory.TopLeft(HudFactory.Tinted("icon", _chip.rectTransform, Icons.Sliders, Theme.Ready), 7f, 4f, 12f, 12f);
        _chipText = HudFactory.Label("text", _chip.rectTransform, 11.5f, Theme.Ready, Align.Left);

        // Slots count from the right edge: lock in slot 0, style in slot 1, settings in slot 2.
        _lockButton = ControlButton(Icons.LockOpen, 0, out _lockTooltip);
        _styleButton = ControlButton(Icons.LayoutGrid, 1, out _styleTooltip);
        _settingsButton = ControlButton(Icons.Sliders, 2, out var settingsTooltip);
        settingsTooltip.text = "<b>Settings</b>\nPocket\u00A0Compendium's settings, on the Boss list page.";
    }

    IconButton ControlButton(Sprite icon, int slot, out Il2Cpp.UIShowToolTip tooltip)
    {
        var button = new IconButton(_header, icon, ControlSize, ControlIconSize);
        button.Rect.anchorMin = button.Rect.anchorMax = new Vector2(1f, 0.5f);
        button.Rect.pivot = new Vector2(1f, 0.5f);
        // x = -8 - slot*26, so the buttons sit at -8, -34 and -60 from the right edge.
        button.Rect.anchoredPosition = new Vector2(-8f - slot * (ControlSize + 4f), -1f);
        tooltip = button.Rect.gameObject.AddComponent<Il2Cpp.UIShowToolTip>();
        return button;
    }

    void Layout(float width)
    {
        _header.sizeDelta = new Vector2(width, HeaderHeight);
        // With a top pivot, y = 32 in compact mode puts the header fully above the panel's rect,
        // so it overlays without taking room from the tiles.
        _header.anchoredPosition = new Vector2(0f, _compact ? HeaderHeight : 0f);

        float left = 10f;
        const float top = AccentHeight;
        HudFactory.TopLeft(_title.Rect, left, top, 70f, BarHeight);
        // left moves right past each laid-out element, with an 8-pixel gap after each one.
        left += Mathf.Ceil(_title.PreferredWidth) + 8f;
        HudFactory.TopLeft(_count.Rect, left, top, 50f, BarHeight);
        left += _count.PreferredWidth > 0f ? Mathf.Ceil(_count.PreferredWidth) + 8f : 0f;

        var chip = ChipText();
        // 3 * 26 + 8 = 86 pixels kept free for the buttons at the right.
        const float controls = 3 * (ControlSize + 4f) + 8f;
        var available = width - controls - left;
        _chip.gameObject.SetActive(chip != null);
        if (chip != null)
        {
            _chipText.Value = chip;
            var chipWidth = 24f + Mathf.Ceil(_chipText.PreferredWidth) + 8f;
            // The chip is hidden if its width (32 plus the text width) does not fit in the free
            // space with a 6-pixel margin.
            _chip.gameObject.SetActive(chipWidth <= available - 6f);
            HudFactory.TopLeft(_chip, left, top + 5f, chipWidth, ControlSize - 2f);
            // The text starts at 23, right of the 12-pixel icon placed at 7, and keeps a 6-pixel
            // right margin.
            HudFactory.TopLeft(_chipText.Rect, 23f, 0f, chipWidth - 29f, ControlSize - 2f);
        }

        _styleButton.Icon = _compact ? Icons.LayoutList : Icons.LayoutGrid;
        _styleTooltip.text = _compact
            ? "<b>List</b>\nRows with names, levels and distances."
            : "<b>Compact</b>\nPortraits with times.";

        var contentTop = _compact ? 0f : HeaderHeight;
        // The estimate note appears only in list mode when the tracker is not exact.
        var footer = !_exact && !_compact;
        _footer.SetActive(footer);
        var footerHeight = 0f;
        if (footer)
        {
            _footer.Rect.sizeDelta = new Vector2(width - 20f, 0f);
            // Preferred text height at the wrapped width plus 14 pixels, so the 7-pixel offset
            // below leaves equal padding above and below.
            footerHeight = Mathf.Ceil(_footer.Text.GetPreferredValues(_footer.Text.text, width - 20f, 0f).y) + 14f;
        }

        // Compact mode never scrolls; list mode is capped by the host's maximum height but keeps
        // at least 44 pixels.
        var availableHeight = _compact ? _contentHeight : Mathf.Max(EmptyHeight + 4f, Host.MaxHeight - contentTop - footerHeight);
        Host.ResizesHeight = !_compact;
        // Example: content 500, MaxHeight 400, header 32 and footer 40 give an available height of
        // 328, so the viewport is 328 and the scroll range is 0 to 172.
        _viewportHeight = Mathf.Min(_contentHeight, availableHeight);
        // Clamped again because a rebuild may have shrunk the content below the old scroll offset.
        _scroll = Mathf.Clamp(_scroll, 0f, Mathf.Max(0f, _contentHeight - _viewportHeight));

        HudFactory.TopLeft(_viewport, 0f, contentTop, width, _viewportHeight);
        _content.sizeDelta = new Vector2(width, _contentHeight);
        _content.anchoredPosition = new Vector2(0f, _scroll);

        if (footer)
        {
            HudFactory.TopLeft(_footer.Rect, 10f, contentTop + _viewportHeight + 7f, width - 20f, footerHeight - 14f);
        }

        Host.SetFittedSize(width, contentTop + _viewportHeight + footerHeight);
        if (!_compact)
        {
            // List mode always shows the header; in compact mode UpdateInput shows it on hover.
            SetHeaderShown(true);
        }
    }

    /// <summary>
    /// Returns null when the level filter adds no limit, and Layout hides the chip on null.
    /// </summary>
    string ChipText()
    {
        return _filter.Levels switch
        {
            LevelFilter.NotTrivial => "Not trivial",
            LevelFilter.NearMine => "Near my level",
            LevelFilter.Custom => $"Levels {_filter.From} to {_filter.To}",
            _ => null
        };
    }

    void SetHeaderShown(bool shown)
    {
        // Calls SetActive only when the state actually changes.
        if (_header.gameObject.activeSelf != shown)
        {
            _header.gameObject.SetActive(shown);
        }
    }

    void UpdateLockLook()
    {
        var locked = Host.EffectivelyLocked;
        _lockButton.Icon = locked ? Icons.Lock : Icons.LockOpen;
        _lockButton.Active = locked;
        _lockTooltip.text = PanelHost.LockAll()
            ? "<b>Panels locked</b>\nEvery panel is locked. Click to open the Layout settings."
            : locked ? "<b>Unlock panel</b>\nAllow dragging from the header and resizing from the corner." : "<b>Lock panel</b>\nPrevent dragging and resizing.";
    }

    /// <summary>
    /// Combines the aligned monster and entry at index with the player context; distance is shown
    /// only when the direction setting is on and the monster is in the player's zone.
    /// </summary>
    RowData Data(int index, double now, int playerLevel, Vector2 position, int zone, bool direction)
    {
        var monster = _monsters[index];
        var entry = _entries[index];
        return new RowData
        {
            Monster = monster,
            Entry = entry,
            Silhouette = !entry.Discovered && _filter.Undiscovered == UndiscoveredFilter.Silhouette,
            ShowDistance = direction && monster.Zone == zone,
            Offset = monster.Position - position,
            Now = now,
            PlayerLevel = playerLevel
        };
    }

    /// <summary>
    /// Callers request consecutive indexes from zero, so at most one view is added per call. The
    /// type switch reactivates the view because T carries no shared interface.
    /// </summary>
    static T Pooled<T>(List<T> pool, int index, Func<T> create)
    {
        if (index >= pool.Count)
        {
            pool.Add(create());
        }

        var view = pool[index];
        switch (view)
        {
            case RowView row:
                row.SetActive(true);
                break;
            case TileView tile:
                tile.SetActive(true);
                break;
            case GroupHeaderView header:
                header.SetActive(true);
                break;
            case MoreLineView more:
                more.SetActive(true);
                break;
        }

        return view;
    }

    /// <summary>
    /// Applies hide to every pooled view from index used to the end.
    /// </summary>
    static void Hide<T>(List<T> pool, int used, Action<T> hide)
    {
        for (var i = used; i < pool.Count; i++)
        {
            hide(pool[i]);
        }
    }
}

/// <summary>
/// Zone heading drawn above each group's rows in list mode.
/// </summary>
internal sealed class GroupHeaderView
{
    public const float Height = 22f;

    readonly Image _background;
    readonly Image _line;
    readonly Image _pin;
    readonly Label _name;
    readonly Label _count;

    public GroupHeaderView(Transform parent)
    {
        _background = HudFactory.Box("group", parent, Theme.GroupBg);
        Rect = _background.rectTransform;
        _line = HudFactory.Box("line", Rect, Theme.Line);
        _pin = HudFactory.Tinted("pin", Rect, Icons.Pin, Theme.Ready);
        _name = HudFactory.Label("zone", Rect, 10.5f, Theme.GroupTitle, Align.Left);
        _name.Text.characterSpacing = 14f;
        _count = HudFactory.Label("count", Rect, 11f, Theme.Dim, Align.Right);
    }

    public RectTransform Rect { get; }

    public void SetActive(bool active)
    {
        if (Rect.gameObject.activeSelf != active)
        {
            Rect.gameObject.SetActive(active);
        }
    }

    public void Set(string zone, string count, bool pinned, float width)
    {
        // A 1-pixel divider along the bottom edge of the header.
        HudFactory.TopLeft(_line, 0f, Height - 1f, width, 1f);

        float lineLeft = 10f;
        // The pin shifts the zone name 18 pixels to the right.
        _pin.enabled = pinned;
        if (pinned)
        {
            HudFactory.TopLeft(_pin, lineLeft, 5f, 12f, 12f);
            lineLeft += 18f;
        }

        _count.Value = count;
        // The counter is sized to its text and right-aligned 10 pixels from the edge.
        var counterWidth = Mathf.Ceil(_count.PreferredWidth) + 2f;
        HudFactory.TopLeft(_count.Rect, width - 10f - counterWidth, 0f, counterWidth, Height);
        _name.LocalizedValue = zone.ToUpperInvariant();
        // The name takes the remaining width, leaving an 18-pixel gap before the counter.
        HudFactory.TopLeft(_name.Rect, lineLeft, 0f, width - lineLeft - counterWidth - 18f, Height);
    }
}

/// <summary>
/// Closing line of a group that reports how many of its rows are hidden.
/// </summary>
internal sealed class MoreLineView
{
    public const float Height = 26f;
    const float TextLeft = 50f;

    readonly Image _line;
    readonly Image _icon;
    readonly Label _text;

    public MoreLineView(Transform parent)
    {
        Rect = HudFactory.Rect("more", parent).GetComponent<RectTransform>();
        _line = HudFactory.Box("line", Rect, Theme.RowLine);
        _icon = HudFactory.Tinted("icon", Rect, Icons.EyeOff, Theme.Dim);
        _text = HudFactory.Label("text", Rect, 12f, Theme.Dim, Align.Left);
    }

    public RectTransform Rect { get; }

    public void SetActive(bool active)
    {
        if (Rect.gameObject.activeSelf != active)
        {
            Rect.gameObject.SetActive(active);
        }
    }

    public void Set(string text, float width)
    {
        // The divider sits along the top edge, which separates this line from the rows above it.
        HudFactory.TopLeft(_line, 0f, 0f, width, 1f);
        // Vertically centred: (26 - 13) / 2 = 6.5 pixels from the top.
        HudFactory.TopLeft(_icon, 30f, (Height - 13f) / 2f, 13f, 13f);
        _text.Value = text;
        // The text runs from 50 pixels to 10 pixels short of the right edge.
        HudFactory.TopLeft(_text.Rect, TextLeft, 0f, width - TextLeft - 10f, Height);
    }
}
