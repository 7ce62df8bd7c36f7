/*
 * Draws a floating panel that counts down enemy skills. Its owner calls Reconcile with the enemy
 * list and then RenderTick, and the panel is built on the first SetVisible(true). Each tick sets
 * up one Section per shown enemy and one SkillRow per skill, reusing them from pools that only
 * grow and hiding whatever is left over. Drawing happens in two passes: Draw stacks everything top
 * to bottom and raises a shared running width, then Fit right-aligns each row against that final
 * width. The header, the panel size and the button clicks are handled last.
 */
using System.Collections.Generic;
using Il2Cpp;
using Il2CppMirror;
using PocketCompendium.Core.Features;
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Ui;
using PocketCompendium.Features.BossSkills.Game;
using PocketCompendium.Features.BossSkills.Model;
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Features.BossSkills.Ui;

/// <summary>
/// The boss skills panel: a header with the previewed target and its buttons, then a section per
/// enemy with its portrait and name and a row per skill, longest cooldown first. It sizes itself to
/// its content and scales from its grip.
/// </summary>
internal sealed class HudRoot
{
    /// <summary>
    /// The margin used on the left and right, below the header, and below the last section.
    /// </summary>
    private const float Pad = 8f;
    private const float HeaderHeight = 30f;
    private const float ControlSize = 22f;
    private const float MinWidth = 210f;

    private readonly BossSkillsSettings _settings;
    private readonly Feature _feature;
    private readonly List<Section> _sections = new();
    private readonly List<RectTransform> _dragHandles = new();
    /// <summary>
    /// Reconcile stores the caller's list itself, so any later refill of that list shows up on the
    /// next tick.
    /// </summary>
    private IReadOnlyList<EnemyInfo> _enemies = [];
    private RectTransform _header;
    private Label _title;
    private Label _preview;
    private IconButton _lockButton;
    private IconButton _compactButton;
    private IconButton _settingsButton;
    private IconButton _engagedButton;
    private UIShowToolTip _lockTooltip;
    private UIShowToolTip _engagedTooltip;
    // The panel's own switch: the enemies being fought, or every one around.
    private bool _onlyEngaged = true;

    public HudRoot(BossSkillsSettings settings, Feature feature)
    {
        _settings = settings;
        _feature = feature;
    }

    private PanelHost Host => _settings.Panel;

    /// <summary>Made on the first show; hiding what does not exist yet does nothing.</summary>
    public void SetVisible(bool visible)
    {
        if (visible && !Host.Exists) Create();
        if (Host.Exists) Host.SetVisible(visible);
    }

    public void Reconcile(List<EnemyInfo> enemies) => _enemies = enemies;

    public void RenderTick(double now)
    {
        if (!Host.Exists || !Host.Rect.gameObject.activeSelf) return;
        var compact = _settings.Compact.Value;
        var network = GameAccess.NetworkManagerMmo;
        // Times are marked Estimated only on a pure client whose network manager has no positive
        // time offset yet. A host running the server, or a missing manager, counts as Exact.
        var provenance = !NetworkServer.active && network != null && network.offsetNetworkTime <= 0
            ? GateProvenance.Estimated : GateProvenance.Exact;

        var target = GameAccess.LocalPlayer?.target?.TryCast<Monster>();
        EnemyInfo previewed = null;
        var shown = 0;
        var y = HeaderHeight + Pad;
        var width = MinWidth;
        foreach (var enemy in _enemies)
        {
            if (enemy.Monster == null) continue;
            // In fighting-only mode an enemy that is not engaged is skipped, but if it is the
            // player's target its name still shows in the header. In every-enemy mode this branch
            // never runs, so the preview stays empty.
            if (_onlyEngaged && !enemy.Engaged)
            {
                if (enemy.Monster == target) previewed = enemy;
                continue;
            }
            // The section pool grows by one whenever more enemies are shown than ever before.
            if (shown == _sections.Count) _sections.Add(new Section(Host.Rect));
            var section = _sections[shown++];
            section.SetActive(true);
            // y carries the next free top from one section to the next, and width only ever grows
            // to the widest content.
            y = section.Draw(enemy, compact, y, now, provenance, ref width);
        }
        for (var i = shown; i < _sections.Count; i++) _sections[i].SetActive(false);

        _preview.Value = previewed != null ? previewed.Name : "";
        _preview.Color = previewed != null ? Theme.Readable(previewed.TierColor) : Theme.Muted;
        // The header needs room for the padding, the title, an 8 gap, the preview and four buttons
        // of 26 each. For example, a 40 title and a 60 preview give 8+40+8+60+104+8 = 228, which
        // beats the 210 minimum.
        width = Mathf.Max(width, Pad + _title.PreferredWidth + 8f + _preview.PreferredWidth + 4f * (ControlSize + 4f) + Pad);
        // Fit must come after every Draw, because rows are right-aligned to the final width.
        foreach (var section in _sections) section.Fit(width);
        _header.sizeDelta = new Vector2(width, HeaderHeight);
        HudFactory.TopLeft(_preview.Rect, Pad + _title.PreferredWidth + 8f, 0f, _preview.PreferredWidth + 2f, HeaderHeight);
        Host.SetContentWidth(width);
        // With nothing shown only the header remains. Otherwise y already includes the header and
        // each section, so one more Pad closes the bottom.
        Host.SetHeight(shown == 0 ? HeaderHeight : y + Pad);

        UpdateInput(compact);
    }

    public void Dispose()
    {
        // The sections are children of the destroyed host, so the pools are emptied and a later
        // Create starts fresh.
        Host.Destroy();
        _sections.Clear();
        _dragHandles.Clear();
    }

    private void Create()
    {
        Host.Create();
        // The background is added first so the header and the sections created later draw over it.
        HudFactory.Stretch(HudFactory.Box("background", Host.Rect, Theme.Panel));
        var header = HudFactory.Box("header", Host.Rect, Theme.Header);
        // The header must catch the pointer because it is the drag handle given to Host.Update.
        header.raycastTarget = true;
        _header = HudFactory.TopLeft(header, 0f, 0f, MinWidth, HeaderHeight);
        _title = HudFactory.Label("title", _header, 14f, Theme.Gold, Align.Left, bold: true);
        HudFactory.TopLeft(_title.Rect, Pad, 0f, 90f, HeaderHeight);
        _title.Value = "Skills";
        _preview = HudFactory.Label("preview", _header, 12.5f, Theme.Muted, Align.Left);
        // Slots count leftward from the right edge: lock, compact, settings, then the engaged
        // switch.
        _lockButton = Control(Icons.LockOpen, 0, out _lockTooltip);
        _compactButton = Control(Icons.LayoutList, 1, out var compactTooltip);
        compactTooltip.text = "<b>Compact rows</b>\nSmaller rows and icons.";
        _settingsButton = Control(Icons.Sliders, 2, out var settingsTooltip);
        settingsTooltip.text = "<b>Settings</b>\nPocket\u00A0Compendium's settings, on the Boss skills page.";
        _engagedButton = Control(Icons.Swords, 3, out _engagedTooltip);
        _dragHandles.Add(_header);
    }

    // Slots count from the header's right edge.
    private IconButton Control(Sprite icon, int slot, out UIShowToolTip tooltip)
    {
        var button = new IconButton(_header, icon, ControlSize, 15f);
        button.Rect.anchorMin = button.Rect.anchorMax = button.Rect.pivot = new Vector2(1f, 0.5f);
        // Slot 2, for example, sits at -8 - 2*26 = -60 from the header's right edge.
        button.Rect.anchoredPosition = new Vector2(-Pad - slot * (ControlSize + 4f), 0f);
        tooltip = button.Rect.gameObject.AddComponent<UIShowToolTip>();
        tooltip.enabled = true;
        return button;
    }

    private void UpdateInput(bool compact)
    {
        Host.UpdateGrip();
        _lockButton.Icon = Host.EffectivelyLocked ? Icons.Lock : Icons.LockOpen;
        _lockButton.Active = Host.EffectivelyLocked;
        // The tooltip tells a global lock apart from this panel's own lock, since the two clicks
        // do different things.
        _lockTooltip.text = PanelHost.LockAll()
            ? "<b>Panels locked</b>\nEvery panel is locked. Click to open the Layout settings."
            : Host.Locked ? "<b>Unlock panel</b>\nAllow dragging and scaling." : "<b>Lock panel</b>\nPrevent dragging and scaling.";
        _compactButton.Active = compact;
        _engagedButton.Active = _onlyEngaged;
        _engagedTooltip.text = _onlyEngaged
            ? "<b>Fighting only</b>\nShows the enemies you fight. Click to show every one around."
            : "<b>Every enemy</b>\nShows every enemy around. Click to show only the ones you fight.";

        if (_lockButton.Update())
        {
            // While every panel is locked, the click opens the layout settings instead of changing
            // this panel's lock.
            if (PanelHost.LockAll()) SettingsWindow.Current?.OpenLayout();
            else Host.Locked = !Host.Locked;
        }
        // The new compact value is read at the start of the next RenderTick.
        if (_compactButton.Update()) _settings.Compact.Value = !compact;
        if (_settingsButton.Update()) SettingsWindow.Current?.Open(_feature);
        if (_engagedButton.Update()) _onlyEngaged = !_onlyEngaged;
        Host.Update(_dragHandles);
    }

    /// <summary>One enemy: its portrait and name, then its skills.</summary>
    private sealed class Section
    {
        private readonly RectTransform _parent;
        private readonly PortraitView _portrait;
        private readonly Label _name;
        private readonly List<SkillRow> _rows = new();

        public Section(RectTransform parent)
        {
            _parent = parent;
            _portrait = new PortraitView(parent, 28f, 2f);
            _name = HudFactory.Label("enemy", parent, 13f, Theme.Text, Align.Left, bold: true, truncate: true);
        }

        public void SetActive(bool active)
        {
            _portrait.Rect.gameObject.SetActive(active);
            _name.SetActive(active);
            // Hiding a section hides all its rows. Showing it does not, because Draw turns on only
            // the rows it uses.
            if (!active) foreach (var row in _rows) row.SetActive(false);
        }

        public float Draw(EnemyInfo enemy, bool compact, float y, double now, GateProvenance provenance, ref float width)
        {
            var size = compact ? 20f : 28f;
            _portrait.Rect.sizeDelta = new Vector2(size, size);
            HudFactory.TopLeft(_portrait.Rect, Pad, y, size, size);
            _portrait.Set(enemy.Portrait, enemy.TierColor, false, 0f, false, false);
            _name.LocalizedValue = enemy.Name;
            _name.Color = Theme.Readable(enemy.TierColor);
            HudFactory.TopLeft(_name.Rect, Pad + size + 6f, y, _name.PreferredWidth + 2f, size);
            width = Mathf.Max(width, Pad + size + 6f + _name.PreferredWidth + Pad);
            y += size + 4f;

            var monster = enemy.Monster;
            // cooldowns keeps the order of enemy.Skills, so order holds indices into enemy.Skills.
            // casting becomes the latest cast end among this enemy's tracked skills.
            var cooldowns = enemy.Skills.ConvertAll(skill => skill.TotalCooldown);
            var casting = 0.0;
            foreach (var skill in enemy.Skills)
                casting = System.Math.Max(casting, LiveSkills.Of(monster, skill.Index).CastTimeEnd);
            var order = SkillOrdering.ByCooldownDesc(cooldowns);
            for (var i = 0; i < order.Length; i++)
            {
                if (i == _rows.Count) _rows.Add(new SkillRow(_parent));
                var skill = enemy.Skills[order[i]];
                var live = LiveSkills.Of(monster, skill.Index);
                var template = monster.skills.skillTemplates[skill.Index];
                var castTime = template.castTime.Get(EnemyDiscovery.Level(monster, skill.Index));
                // Another skill's cast holds this one back until it ends.
                var other = live.CastTimeEnd >= casting ? 0 : casting;
                var gate = Gates.For(live.CastTimeEnd, live.CooldownEnd, monster.stunTimeEnd, other, castTime, now, provenance);
                _rows[i].SetActive(true);
                y = _rows[i].Draw(skill, gate, now, compact, y, ref width);
            }
            // Rows left over from an enemy with more skills are hidden.
            for (var i = order.Length; i < _rows.Count; i++) _rows[i].SetActive(false);
            return y + 4f;
        }

        public void Fit(float width)
        {
            foreach (var row in _rows) row.Fit(width);
        }
    }

    /// <summary>One skill: its icon and name on the left, the cast caption and the readout on the right.</summary>
    private sealed class SkillRow
    {
        private readonly Image _icon;
        private readonly Label _name;
        private readonly Label _cast;
        private readonly Label _readout;
        private float _top;
        private float _height;
        private RowLayoutVm _layout;

        public SkillRow(RectTransform parent)
        {
            _icon = HudFactory.Icon("skill", parent);
            _name = HudFactory.Label("skill", parent, 12.5f, Theme.Text, Align.Right, truncate: true);
            _cast = HudFactory.Label("cast", parent, 11.5f, Theme.Cast, Align.Right, bold: true);
            _cast.Value = "Casting ";
            _readout = HudFactory.Label("readout", parent, 12.5f, Theme.Text, Align.Right, bold: true);
        }

        public void SetActive(bool active)
        {
            _icon.gameObject.SetActive(active);
            _name.SetActive(active);
            _cast.SetActive(active && _layout.ShowCastLabel);
            _readout.SetActive(active);
        }

        public float Draw(TrackedSkill skill, in GateVm gate, double now, bool compact, float y, ref float width)
        {
            _top = y;
            _height = compact ? 18f : 24f;
            var icon = compact ? 14f : 18f;
            _icon.sprite = skill.Icon!;
            // The icon is centred in the row. A normal row is 24 tall with an 18 icon, so the icon
            // sits 3 below the row's top.
            HudFactory.TopLeft(_icon, Pad, y + (_height - icon) / 2f, icon, icon);
            _name.LocalizedValue = skill.Name;
            _readout.Value = Gates.Text(gate, now);
            // A skill that is cooling keeps the plain text colour. Only the other states get their
            // own colour.
            _readout.Color = gate.Status switch
            {
                GateStatus.Ready => Theme.Ready,
                GateStatus.Casting => Theme.Cast,
                GateStatus.Window => Theme.Due,
                GateStatus.Locked => Theme.Steel,
                _ => Theme.Text,
            };
            var castWidth = Mathf.Ceil(_cast.PreferredWidth);
            // RowLayout decides whether the Casting caption shows, given the readout and caption
            // widths and whether this skill is mid-cast.
            _layout = RowLayout.For(Mathf.Ceil(_readout.PreferredWidth), Pad, castWidth, gate.Status == GateStatus.Casting);
            _cast.SetActive(_layout.ShowCastLabel);
            // Asks for room for the padding, the icon, a gap and the name, adjusted by the
            // right-hand space RowLayout reports in NameRightOffset.
            width = Mathf.Max(width, Pad + icon + 8f + _name.PreferredWidth - _layout.NameRightOffset + 4f);
            return y + _height;
        }

        // Laid out from the right edge once the panel's width is known.
        public void Fit(float width)
        {
            var icon = _icon.rectTransform.sizeDelta.x;
            var timeRight = width - Pad;
            var readout = Mathf.Ceil(_readout.PreferredWidth);
            // The readout ends at the right padding, and the cast caption sits directly to its
            // left.
            HudFactory.TopLeft(_readout.Rect, timeRight - readout, _top, readout, _height);
            var castWidth = Mathf.Ceil(_cast.PreferredWidth);
            HudFactory.TopLeft(_cast.Rect, timeRight - readout - castWidth, _top, castWidth, _height);
            var left = Pad + icon + 6f;
            // The name starts after the icon and ends where the layout's offset says. Its width is
            // clamped at zero so a narrow panel never gets a negative size.
            HudFactory.TopLeft(_name.Rect, left, _top, Mathf.Max(0f, width + _layout.NameRightOffset - 4f - left), _height);
        }
    }
}
