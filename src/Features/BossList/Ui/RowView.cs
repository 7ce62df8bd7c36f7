using System.Text;
using Il2Cpp;
using Il2CppTMPro;
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Text;
using PocketCompendium.Core.Tracking;
using PocketCompendium.Core.Ui;
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Features.BossList.Ui;

/// <summary>
/// One boss in the list: portrait, name, level, and its spawn state.
/// </summary>
internal sealed class RowView
{
    public const float Height = 46f;

    private const float Pad = 9f;
    private const float PortraitSize = 32f;
    private const float ArrowSize = 20f;
    private const float TextLeft = Pad + PortraitSize + 9f;
    private const float IconSize = 14f;
    private const float IconGap = 5f;

    // Top line: name and state. Bottom line: level, with a skull for skulled bosses.
    private const float TopLine = 4f;
    private const float TopHeight = 21f;
    private const float BottomLine = 24f;
    private const float BottomHeight = 18f;

    private static readonly Color ArrowBackground = new(1, 1, 1, 0.05f);
    private static readonly Color ArrowRing = new(1, 1, 1, 0.18f);
    /// <summary>
    /// Only the RGB hex goes into the rich-text colour tags of the level line, so Theme.Muted's
    /// alpha is dropped there.
    /// </summary>
    private static readonly string NoteColour = "#" + ColorUtility.ToHtmlStringRGB(Theme.Muted);

    private readonly Image _background;
    private readonly Image _hoverBar;
    private readonly Image _line;
    private readonly PortraitView _portrait;
    private readonly Label _name;
    private readonly Image _skull;
    private readonly Label _level;
    private readonly Image _valueIcon;
    private readonly Label _value;
    private readonly Label _distance;
    private readonly RectTransform _arrowCircle;
    private readonly RectTransform _arrow;
    private readonly UIShowToolTip _tooltip;
    private string? _tooltipText;

    private TrackedMonster? _monster;
    /// <summary>
    /// _shownRules starts null while Set always reads monster.Rules, so the first Set always builds
    /// the level text.
    /// </summary>
    private SpawnRules? _shownRules;
    private int _shownLevel = -1;

    public RowView(Transform parent)
    {
        _background = HudFactory.Box("row", parent, Color.clear);
        // The clear background still takes raycasts, which the tooltip and the hover fill rely on.
        _background.raycastTarget = true;
        Rect = _background.rectTransform;
        _tooltip = _background.gameObject.AddComponent<UIShowToolTip>();

        _line = HudFactory.Box("line", Rect, Theme.RowLine);
        _hoverBar = HudFactory.Box("hover", Rect, Theme.Gold);

        _portrait = new PortraitView(Rect, PortraitSize, 2f);
        HudFactory.TopLeft(_portrait.Rect, Pad, 7, PortraitSize, PortraitSize);

        // Both columns are laid out together in Set, each one sized by
        // the text it actually contains.
        _name = HudFactory.Label("name", Rect, IconSize, Theme.Text, Align.Left, truncate: true);

        _skull = HudFactory.Tinted("skull", Rect, Icons.Skull, Theme.LevelRed);
        _level = HudFactory.Label("level", Rect, 12f, Theme.Muted, Align.Left);
        _valueIcon = HudFactory.Tinted("valueIcon", Rect, null, Theme.Muted);
        _value = HudFactory.Label("value", Rect, IconSize, Theme.Text, Align.Right, bold: true);

        _distance = HudFactory.Label("distance", Rect, 12f, Theme.Muted, Align.Right, bold: true);

        var circle = HudFactory.Tinted("direction", Rect, Shapes.Disc, ArrowBackground);
        _arrowCircle = circle.rectTransform;
        HudFactory.Stretch(HudFactory.Tinted("ring", _arrowCircle, Shapes.Ring, ArrowRing));
        var arrow = HudFactory.Tinted("arrow", _arrowCircle, Icons.Arrow, Theme.Text);
        _arrow = arrow.rectTransform;
        _arrow.sizeDelta = new Vector2(11, 11);
    }

    public RectTransform Rect { get; }

    public TrackedMonster? Monster => _monster;

    public void SetActive(bool active)
    {
        if (Rect.gameObject.activeSelf != active) Rect.gameObject.SetActive(active);
        // A hidden row reports no monster until the next Set.
        if (!active) _monster = null;
    }

    /// <summary>
    /// Lays the row out from the right edge leftwards: arrow, then state text and icon. The name
    /// takes whatever width remains. width is the row's full width.
    /// </summary>
    public void Set(in RowData data, float width, bool first, bool watched)
    {
        _monster = data.Monster;
        var monster = data.Monster;
        var state = monster.State;

        float right = width - Pad;

        // The first row has no divider above it.
        _line.enabled = !first;
        HudFactory.TopLeft(_line, 0, 0, width, 1f);
        HudFactory.TopLeft(_hoverBar, 0, 0, 2, Height);

        var tierColour = GameAccess.TierColor(monster.Tier);
        _portrait.Set(GameAccess.Portrait(monster.Definition), tierColour, down: !state.IsUp,
            StateText.Remaining(in state, monster.Rules, data.Now), watched, data.Silhouette);

        // The arrow points at the boss, with a dark circle behind it.
        _arrowCircle.gameObject.SetActive(data.ShowDistance);
        if (data.ShowDistance)
        {
            HudFactory.TopLeft(_arrowCircle, right - ArrowSize, 13, ArrowSize, ArrowSize);
            // Atan2 measures from the +x axis, so 90 is taken off. An offset of (0, 1) gives 0
            // degrees and leaves the arrow unrotated; (1, 0) gives -90, a quarter turn clockwise.
            float degrees = Mathf.Atan2(data.Offset.y, data.Offset.x) * Mathf.Rad2Deg - 90f;
            _arrow.localRotation = Quaternion.Euler(0, 0, degrees);
            // Reserves the arrow and a 9 unit gap. With width 300, right goes from 291 to 262.
            right -= ArrowSize + 9f;
        }

        var look = StateLook.Of(in state, monster.Rules.NightWindow,
            monster.AltarItem != null ? monster.AltarItem.image : null);

        _value.Value = StateText.Value(in state, data.Now);
        _value.Color = look.TextColor;

        // Bold belongs to the good states only.
        _value.Text.fontStyle = look.Bold ? FontStyles.Bold : FontStyles.Normal;

        // Each column fits what it contains: the state sits flush against
        // the right edge and the name takes the rest.
        float valueWidth = Mathf.Ceil(_value.PreferredWidth) + 1;
        HudFactory.TopLeft(_value.Rect, right - valueWidth, TopLine, valueWidth, TopHeight);
        float valueLeft = right - valueWidth;

        bool hasIcon = look.Icon != null;
        _valueIcon.enabled = hasIcon;
        if (hasIcon)
        {
            _valueIcon.sprite = look.Icon;
            _valueIcon.color = look.IconColor;
            // The icon sits left of the text with a 5 unit gap, moving valueLeft 19 further left.
            valueLeft -= IconGap + IconSize;
            HudFactory.TopLeft(_valueIcon, valueLeft, TopLine + (TopHeight - IconSize) / 2f, IconSize, IconSize);
        }

        _distance.SetActive(data.ShowDistance);
        if (data.ShowDistance)
        {
            _distance.Value = Mathf.RoundToInt(data.Offset.magnitude) + " yd";
            // Right-aligned under the state, spanning from 20 units left of valueLeft to the right
            // edge so a short state still leaves the distance room.
            HudFactory.TopLeft(_distance.Rect, valueLeft - ArrowSize, BottomLine, right - valueLeft + ArrowSize, BottomHeight);
        }

        // The name stops 8 units short of the state column but is never narrower than 20. With
        // valueLeft at 200 and TextLeft at 50, it is 142 wide.
        float nameWidth = Mathf.Max(ArrowSize, valueLeft - 8f - TextLeft);
        _name.Color = data.Silhouette ? Theme.Dim : Theme.Readable(tierColour);
        _name.LocalizedValue = data.Silhouette ? "???" : GameText.EntityName(monster.Key);
        HudFactory.TopLeft(_name.Rect, TextLeft, TopLine, nameWidth, TopHeight);

        var band = LevelBands.Of(monster.Level, data.PlayerLevel);
        bool skulled = band == LevelBand.Skull;
        _skull.enabled = skulled;
        float levelLeft = TextLeft;
        if (skulled)
        {
            HudFactory.TopLeft(_skull, TextLeft, BottomLine + 2f, 12, 12);
            levelLeft += 12f + IconGap;
        }

        // The spawn reason only changes when the data does, not once a
        // second with the clock.
        if (monster.Level != _shownLevel || !ReferenceEquals(monster.Rules, _shownRules))
        {
            _shownLevel = monster.Level;
            _shownRules = monster.Rules;

            // Only the chance and the window are spelled out here, in the
            // muted colour.
            var text = new StringBuilder("Lv ").Append(monster.Level);
            // The chance is written only for coin-flip spawns that carry a percentage.
            if (monster.Rules.Origin == SpawnOrigin.Placed &&
                monster.Rules.ChancePercent is { } chance)
            {
                text.Append("  <color=").Append(NoteColour).Append(">·  ")
                    .Append(chance).Append("% chance</color>");
            }
            if (monster.Rules.HasWindow)
            {
                text.Append("  <color=").Append(NoteColour).Append(">·  ")
                    .Append(StateText.Hours(monster.Rules)).Append("</color>");
            }
            _level.Value = text.ToString();
        }
        // The level colour tracks the player's level, which the rules do not, so it is set
        // every refresh.
        _level.Color = StateLook.LevelColor(band);
        // Shifted right past the skull and narrowed by the same amount, so the level text ends
        // where the name does.
        HudFactory.TopLeft(_level.Rect, levelLeft, BottomLine, nameWidth - (levelLeft - TextLeft), BottomHeight);
    }

    public void SetTooltip(string? text)
    {
        // Skips rewriting the tooltip when the text has not changed.
        if (_tooltipText == text) return;
        _tooltipText = text;
        _tooltip.text = text;
    }

    /// <summary>Fills the row on hover.</summary>
    public bool UpdateHover()
    {
        bool hovered = Pointer.Over(Rect);
        _background.color = hovered ? Theme.Hover : Color.clear;
        _hoverBar.enabled = hovered;
        return hovered;
    }
}

/// <summary>The colour and icon that say what a boss's spawn state means.</summary>
internal readonly struct StateLook
{
    private StateLook(Sprite? icon, Color iconColor, Color textColor, bool bold)
    {
        Icon = icon;
        IconColor = iconColor;
        TextColor = textColor;
        Bold = bold;
    }

    public Sprite? Icon { get; }
    public Color IconColor { get; }
    public Color TextColor { get; }
    public bool Bold { get; }

    /// <summary>
    /// With a null altarItem an Altar state gets no icon, and RowView.Set then hides the icon slot.
    /// </summary>
    public static StateLook Of(in TrackedState state, bool nightWindow, Sprite? altarItem)
    {
        switch (state.State)
        {
            case SpawnState.Up:
                return new StateLook(null, Theme.Ready, Theme.Ready, true);

            // Called out like an up boss, in the same colour.
            case SpawnState.InCombat:
                return new StateLook(Icons.Swords, Theme.Ready, Theme.Ready, true);

            case SpawnState.Chance:
                return new StateLook(Icons.Dices, Theme.Muted, Theme.Text, false);

            // Both the hourglass and the text carry the due colour.
            case SpawnState.Due:
                return new StateLook(Icons.Hourglass, Theme.Due, Theme.Due, false);

            // A window the boss is up in, in the day's colour, or the night's
            // when its window is at night.
            case SpawnState.Window:
                return nightWindow
                    ? new StateLook(Icons.Moon, Theme.Night, Theme.Night, false)
                    : new StateLook(Icons.Sun, Theme.Due, Theme.Due, false);

            case SpawnState.Guards:
                return new StateLook(Icons.Shield, Theme.Muted, Theme.Text, false);

            // Down until its altar is used; the altar item is the icon.
            case SpawnState.Altar:
                // White keeps the item sprite in its own colours.
                return new StateLook(altarItem, Color.white, Theme.Dim, false);

            case SpawnState.Seen:
                return new StateLook(Icons.Eye, Theme.Muted, Theme.Muted, false);

            case SpawnState.NotSeen:
                return new StateLook(Icons.EyeOff, Theme.Dim, Theme.Dim, false);

            // States with no case here, such as Respawns and Estimated, show plain text and no
            // icon.
            default:
                return new StateLook(null, Theme.Text, Theme.Text, false);
        }
    }

    /// <summary>
    /// The colour a boss's level reads in, by its band against the player's level.
    /// </summary>
    public static Color LevelColor(LevelBand band) => band switch
    {
        LevelBand.Gray => Theme.LevelGray,
        LevelBand.Green => Theme.LevelGreen,
        LevelBand.White => Theme.LevelWhite,
        LevelBand.Yellow => Theme.LevelYellow,
        _ => Theme.LevelRed,
    };
}
