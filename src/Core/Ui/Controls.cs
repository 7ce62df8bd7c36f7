/*
 * Builds small UI controls from HudFactory images and labels under a parent the caller gives: a
 * styled button, an on/off switch, a row of options and a number stepper. Each view exposes its
 * RectTransform so the caller can size and place it. None keeps a value of its own: the caller
 * pushes state in through Set and polls input each frame through Update or OptionAtPointer, which
 * test Pointer against the view's rects. Looks change only by reassigning Theme colours to the
 * existing image and label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Core.Ui;

public enum ButtonStyle
{
    // Filled in the accent colour.
    Primary,
    // A neutral fill.
    Secondary,
    // Text alone.
    Link
}

/// <summary>A rounded button with a centred caption; it restyles for hover in Update.</summary>
public sealed class ButtonView
{
    /// <summary>
    /// Secondary fills are faint white overlays, 7% alpha at rest and 12% on hover, so the panel
    /// behind shows through.
    /// </summary>
    private static readonly Color SecondaryFill = new(1f, 1f, 1f, 0.07f);
    private static readonly Color SecondaryHover = new(1f, 1f, 1f, 0.12f);

    private readonly ButtonStyle _style;
    private readonly Image _background;
    private readonly Label _label;

    public ButtonView(Transform parent, string text, ButtonStyle style, float width, float height)
    {
        _style = style;
        _background = HudFactory.Sliced("button", parent, Shapes.Rounded, Color.clear, 0.6f);
        _background.raycastTarget = true;
        Rect = _background.rectTransform;
        Rect.sizeDelta = new Vector2(width, height);

        _label = HudFactory.Label("label", Rect, 13f, Theme.Text, Align.Center, style == ButtonStyle.Primary);
        HudFactory.Stretch(_label.Rect);
        _label.Value = text;
        // Without this first call the background would stay clear until the first Update.
        Restyle(false);
    }

    public RectTransform Rect { get; }

    /// <summary>True on the frame it is clicked.</summary>
    public bool Update()
    {
        // Restyle runs before the click test, so hover shows on every frame Update is called; a
        // view that is not updated keeps its last look.
        Restyle(Pointer.Over(Rect));
        return Pointer.Clicked(Rect);
    }

    private void Restyle(bool hover)
    {
        switch (_style)
        {
            case ButtonStyle.Primary:
                // Hover mixes 15% white into the accent: a channel at 0.4 becomes 0.4 + 0.15 × (1
                // − 0.4) = 0.49.
                _background.color = hover ? Color.Lerp(Theme.Ready, Color.white, 0.15f) : Theme.Ready;
                _label.Color = Theme.IconBg;
                break;
            case ButtonStyle.Secondary:
                _background.color = hover ? SecondaryHover : SecondaryFill;
                _label.Color = Theme.Text;
                break;
            // Link, and any other style: no fill at all, and hover only lifts the caption from
            // Muted to Text.
            default:
                _background.color = Color.clear;
                _label.Color = hover ? Theme.Text : Theme.Muted;
                break;
        }
    }
}

/// <summary>An on/off pill with a knob; the caller sizes it and reads its clicks.</summary>
public sealed class SwitchView
{
    /// <summary>
    /// The gap, in units, between the knob and the track's edge.
    /// </summary>
    private const float Inset = 2f;

    private readonly Image _track;
    private readonly Image _knob;

    public SwitchView(Transform parent)
    {
        _track = HudFactory.Sliced("switch", parent, Shapes.Rounded, Theme.Track, 1.3f);
        _track.raycastTarget = true;
        Rect = _track.rectTransform;
        _knob = HudFactory.Tinted("knob", Rect, Shapes.Disc, Theme.Control);
    }

    public RectTransform Rect { get; }

    /// <summary>
    /// Call after the caller has sized Rect, because the knob's width is taken from
    /// Rect.sizeDelta.y at this moment.
    /// </summary>
    public void Set(bool on, bool interactive)
    {
        // The knob is as tall as the track less its inset and sits at the end the value names.
        var side = on ? 1f : 0f;
        var knob = _knob.rectTransform;
        knob.anchorMin = new Vector2(side, 0f);
        knob.anchorMax = new Vector2(side, 1f);
        knob.pivot = new Vector2(side, 0.5f);
        // With a track 20 units tall, the knob is 16 by 16. When on, it is anchored and pivoted at
        // the right edge and moved 2 units in from it.
        var size = Rect.sizeDelta.y - 2f * Inset;
        knob.sizeDelta = new Vector2(size, -2f * Inset);
        knob.anchoredPosition = new Vector2(on ? -Inset : Inset, 0f);

        // When not interactive, the track keeps its own alpha times 0.4. The knob's alpha is set
        // to 0.4 outright, or to 1 when interactive.
        var alpha = interactive ? 1f : 0.4f;
        var track = on ? Theme.Ready : Theme.Track;
        var dot = on ? Color.white : Theme.Control;
        _track.color = new Color(track.r, track.g, track.b, track.a * alpha);
        _knob.color = new Color(dot.r, dot.g, dot.b, alpha);
    }
}

/// <summary>A row of options, one of them selected.</summary>
public sealed class SegmentedView
{
    private readonly Image[] _segments;
    private readonly Label[] _labels;

    public SegmentedView(Transform parent, float width, string[] options)
    {
        var background = HudFactory.Sliced("segmented", parent, Shapes.Rounded, Theme.Track, 0.6f);
        Rect = background.rectTransform;
        // Only the width comes from the caller; the height stays as Sliced made it.
        Rect.sizeDelta = new Vector2(width, Rect.sizeDelta.y);
        _segments = new Image[options.Length];
        _labels = new Label[options.Length];
        for (var i = 0; i < options.Length; i++)
        {
            // Each option takes an equal share of the width, whatever size the caller gives the row.
            _segments[i] = HudFactory.Sliced("option", Rect, Shapes.Rounded, Color.clear, 0.5f);
            _segments[i].raycastTarget = true;
            // With three options, the second spans anchors 1/3 to 2/3 of the row.
            HudFactory.Place(_segments[i], new Vector2((float)i / options.Length, 0f),
                new Vector2((float)(i + 1) / options.Length, 1f), new Vector2(2f, 2f), new Vector2(-2f, -2f));
            _labels[i] = HudFactory.Label("label", _segments[i].rectTransform, 12.5f, Theme.Muted, Align.Center, false, true);
            HudFactory.Stretch(_labels[i].Rect);
            _labels[i].Value = options[i];
        }
    }

    public RectTransform Rect { get; }

    /// <summary>
    /// An index of -1, or any index out of range, leaves every segment unselected.
    /// </summary>
    public void Set(int selectedIndex)
    {
        for (var i = 0; i < _segments.Length; i++)
        {
            _segments[i].color = i == selectedIndex ? Theme.ReadyBg : Color.clear;
            _labels[i].Color = i == selectedIndex ? Theme.Ready : Theme.Muted;
        }
    }

    /// <summary>The option under the pointer, or -1. It leaves the press to the caller.</summary>
    public int OptionAtPointer()
    {
        // Segments are tested left to right, so the first match wins where rects overlap.
        for (var i = 0; i < _segments.Length; i++)
            if (Pointer.Over(_segments[i].rectTransform))
                return i;
        return -1;
    }
}

/// <summary>A number between a minus and a plus button.</summary>
public sealed class StepperView
{
    private const float ButtonWidth = 26f;

    private readonly Image _minus;
    private readonly Image _plus;
    private readonly Label _value;
    /// <summary>
    /// Written only by Set; until the first Set it is false and Update returns 0.
    /// </summary>
    private bool _enabled;

    public StepperView(Transform parent)
    {
        var background = HudFactory.Sliced("stepper", parent, Shapes.Rounded, Theme.Track, 0.6f);
        Rect = background.rectTransform;
        _minus = Button("minus", "-", 0f);
        _plus = Button("plus", "+", 1f);
        _value = HudFactory.Label("value", Rect, 13f, Theme.Text, Align.Center);
        // The number fills the row less one ButtonWidth at each end, so it sits between the two
        // buttons.
        HudFactory.Stretch(_value.Rect, new Vector2(ButtonWidth, 0f), new Vector2(-ButtonWidth, 0f));
    }

    public RectTransform Rect { get; }

    public void Set(int value, bool enabled)
    {
        _enabled = enabled;
        _value.Value = value.ToString();
        _value.Color = enabled ? Theme.Text : Theme.Dim;
    }

    /// <summary>This frame's change: -1 or +1 on a click of either button, and 0 otherwise or while disabled.</summary>
    public int Update()
    {
        // A disabled stepper skips the hover tint as well as the click.
        if (!_enabled) return 0;
        _minus.color = Pointer.Over(_minus.rectTransform) ? Theme.Hover : Color.clear;
        _plus.color = Pointer.Over(_plus.rectTransform) ? Theme.Hover : Color.clear;
        // Minus is tested first, so a click that lands on both counts as -1.
        if (Pointer.Clicked(_minus.rectTransform)) return -1;
        return Pointer.Clicked(_plus.rectTransform) ? 1 : 0;
    }

    /// <summary>
    /// Side 0 pins the button to the left edge and side 1 to the right. The pivot on that same side
    /// lets a zero anchoredPosition sit it flush against the edge.
    /// </summary>
    private Image Button(string name, string text, float side)
    {
        var button = HudFactory.Sliced(name, Rect, Shapes.Rounded, Color.clear, 0.5f);
        button.raycastTarget = true;
        HudFactory.Place(button, new Vector2(side, 0f), new Vector2(side, 1f), Vector2.zero, Vector2.zero);
        button.rectTransform.pivot = new Vector2(side, 0.5f);
        // Full height, because the anchors span 0 to 1 vertically and sizeDelta.y is 0.
        button.rectTransform.sizeDelta = new Vector2(ButtonWidth, 0f);
        button.rectTransform.anchoredPosition = Vector2.zero;
        var label = HudFactory.Label("label", button.rectTransform, 15f, Theme.Muted, Align.Center);
        HudFactory.Stretch(label.Rect);
        label.Value = text;
        return button;
    }
}
