using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Core.Ui;

/// <summary>The search bar's status chip: a 9px dot and a label inside a 24px pill. A filled chip
/// shows it is on; an off chip keeps only a faint outline and a dimmed dot. It has no state of its
/// own, so <see cref="Set"/> owns every colour.</summary>
public sealed class ChipView
{
    public const float Height = 24f;
    private const float DotSize = 9f;

    private static readonly Color FillOn = new(1f, 1f, 1f, 0.07f);
    private static readonly Color OutlineOn = new(1f, 1f, 1f, 0.24f);
    private static readonly Color OutlineOff = new(1f, 1f, 1f, 0.10f);

    private readonly Image _fill;
    private readonly Image _outline;
    private readonly Image _dot;
    private readonly Label _label;
    private Color _dotColor;
    /// <summary>
    /// Nullable so the first Set always applies, since null never equals a bool.
    /// </summary>
    private bool? _shown;

    public ChipView(Transform parent, string text)
    {
        _fill = HudFactory.Sliced("chip", parent, Shapes.Rounded, Color.clear, 1.6f);
        _fill.raycastTarget = true;
        Rect = _fill.rectTransform;
        _outline = HudFactory.Sliced("outline", Rect, Shapes.RoundedOutline, OutlineOff, 1.6f);
        HudFactory.Stretch(_outline, Vector2.zero, Vector2.zero);

        _dot = HudFactory.Tinted("dot", Rect, Shapes.Disc, Color.white);
        // (24 - 9) / 2 = 7.5 centres the dot vertically.
        HudFactory.TopLeft(_dot, DotSize, (Height - DotSize) * 0.5f, DotSize, DotSize);

        _label = HudFactory.Label("label", Rect, 12.5f, Theme.Text, Align.Left, false, false);
        _label.Value = text;
        // Rounded up plus 2 of slack so the text is not clipped; the label starts after a
        // Height-wide lead-in.
        float labelWidth = Mathf.Ceil(_label.PreferredWidth) + 2f;
        HudFactory.TopLeft(_label.Rect, Height, 0f, labelWidth, Height);

        // Lead-in, label and 10 of right padding, e.g. a 40.3 label gives 24 + 43 + 10 = 77.
        Width = Height + labelWidth + 10f;
        Rect.sizeDelta = new Vector2(Width, Height);
    }

    public RectTransform Rect { get; }
    public float Width { get; }

    public void Set(bool on, Color dot)
    {
        // Compares the dot colour as passed, before its alpha is changed below.
        if (_shown == on && _dotColor == dot) return;
        _shown = on;
        _dotColor = dot;
        _fill.color = on ? FillOn : Color.clear;
        _outline.color = on ? OutlineOn : OutlineOff;
        _label.Color = on ? Theme.Text : Theme.Dim;
        // Color is a struct, so this alters only the local copy; the caller's alpha is ignored.
        dot.a = on ? 1f : 0.3f;
        _dot.color = dot;
    }
}
