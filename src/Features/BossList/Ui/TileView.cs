using Il2Cpp;
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Tracking;
using PocketCompendium.Core.Ui;
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Features.BossList.Ui;

/// <summary>
/// One boss in the grid: the portrait under a caption with its spawn state and an icon. Every
/// detail beyond that lives in the tooltip.
/// </summary>
internal sealed class TileView
{
    public const float Size = 44f;

    // The caption colour for the chance and due states.
    private static readonly Color UnknownCaption = new(185f / 255, 194f / 255, 204f / 255, 1);
    private static readonly Color CaptionShade = new(0, 0, 0, 0.85f);

    private readonly PortraitView _portrait;
    private readonly Image _icon;
    private readonly Label _caption;
    private readonly Image _hover;
    private readonly UIShowToolTip _tooltip;
    private string? _tooltipText;

    public TileView(Transform parent)
    {
        _portrait = new PortraitView(parent, Size, 2f);
        Rect = _portrait.Rect;

        // The portrait image must raycast for the hover and the tooltip to work.
        Rect.GetComponent<Image>().raycastTarget = true;
        _tooltip = Rect.gameObject.AddComponent<UIShowToolTip>();

        // A scrim under the caption so it reads on bright portraits.
        var shade = HudFactory.Box("shade", Rect, CaptionShade);
        shade.sprite = Shapes.Shade;
        // The scrim covers the lower 60% of the tile, inset 2 units at the sides and bottom.
        HudFactory.Place(shade.rectTransform, new Vector2(0, 0), new Vector2(1, 0.6f),
            new Vector2(2, 2), new Vector2(-2, 0));

        _hover = HudFactory.Box("hover", Rect, new Color(1, 1, 1, 0.12f));
        HudFactory.Stretch(_hover, new Vector2(2, 2), new Vector2(-2, -2));

        // The state's icon, anchored at the top edge, with a shadow so it reads on a
        // bright portrait.
        _icon = HudFactory.Tinted("icon", Rect, null, Color.white);
        // Anchored and pivoted at the top centre, so the 16 unit icon hangs 6 units below the top
        // edge at any tile size.
        _icon.rectTransform.anchorMin = _icon.rectTransform.anchorMax = new Vector2(0.5f, 1);
        _icon.rectTransform.pivot = new Vector2(0.5f, 1);
        _icon.rectTransform.sizeDelta = new Vector2(16, 16);
        _icon.rectTransform.anchoredPosition = new Vector2(0, -6);
        var iconShadow = _icon.gameObject.AddComponent<Shadow>();
        iconShadow.effectColor = new Color(0, 0, 0, 0.9f);
        iconShadow.effectDistance = new Vector2(1, -1);

        _caption = HudFactory.Label("caption", Rect, 12f, Color.white, Align.Center, truncate: true, bold: true);
        // Outlined, so the caption reads on whatever the portrait is.
        _caption.Text.extraPadding = true;
        _caption.Text.outlineWidth = 0.28f;
        _caption.Text.outlineColor = new Color32(0, 0, 0, 255);
        // A strip along the bottom, 19 units high, reaching 3 units past each side and 2 below the
        // tile.
        HudFactory.Place(_caption.Rect, new Vector2(0, 0), new Vector2(1, 0), new Vector2(-3, -2), new Vector2(3, 17));
    }

    public RectTransform Rect { get; }

    public TrackedMonster? Monster { get; private set; }

    public void SetActive(bool active)
    {
        if (Rect.gameObject.activeSelf != active) Rect.gameObject.SetActive(active);
        // A hidden tile reports no monster until the next Set.
        if (!active) Monster = null;
    }

    public void Set(in RowData data, bool watched)
    {
        Monster = data.Monster;
        var monster = data.Monster;
        var state = monster.State;
        _portrait.Set(GameAccess.Portrait(monster.Definition), GameAccess.TierColor(monster.Tier),
            down: !state.IsUp, StateText.Remaining(in state, monster.Rules, data.Now), watched, data.Silhouette);

        var look = StateLook.Of(in state, monster.Rules.NightWindow,
            monster.AltarItem != null ? monster.AltarItem.image : null);
        // The caption already names the state, so no icon is shown for a fight in progress
        // or a boss that was only seen.
        bool showIcon = look.Icon != null && state.State is not (SpawnState.InCombat or SpawnState.Seen);
        _icon.enabled = showIcon;
        if (showIcon)
        {
            _icon.sprite = look.Icon;
            // Only a night window is tinted. Every other icon stays white so the sprite keeps its
            // own colours.
            _icon.color = state.State == SpawnState.Window && monster.Rules.NightWindow ? Theme.Night : Color.white;
        }

        _caption.Value = StateText.Caption(in state, data.Now);
        // The first match wins: up, then a night window, then chance or due. A day window and
        // everything else stay white.
        _caption.Color = state.IsUp ? Theme.Ready
            : state.State == SpawnState.Window && monster.Rules.NightWindow ? Theme.Night
            : state.State is SpawnState.Chance or SpawnState.Due ? UnknownCaption : Color.white;
    }

    public void SetTooltip(string? text)
    {
        if (_tooltipText == text) return;
        _tooltipText = text;
        _tooltip.text = text;
    }

    /// <summary>Shows the hover fill on the tile.</summary>
    public bool UpdateHover()
    {
        bool hovered = Pointer.Over(Rect);
        _hover.enabled = hovered;
        return hovered;
    }
}
