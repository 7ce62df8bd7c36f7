using PocketCompendium.Core.Ui;
using UnityEngine;

namespace PocketCompendium.Features.WorldMarkers;

/// <summary>One mark on the markers layer, centred on the point it marks, with a round portrait.</summary>
internal abstract class MarkerView
{
    protected MarkerView(RectTransform parent, string name, float size, float ring)
    {
        Rect = HudFactory.Rect(name, parent).GetComponent<RectTransform>();
        Rect.sizeDelta = new Vector2(size, size);
        Portrait = new RoundPortraitView(Rect, size, 2f, ring);
    }

    public RectTransform Rect { get; }

    protected RoundPortraitView Portrait { get; }

    public void SetActive(bool active)
    {
        if (Rect.gameObject.activeSelf != active) Rect.gameObject.SetActive(active);
    }
}

/// <summary>A down monster's spawn point: its round portrait with the pie, its name and its state below.</summary>
internal sealed class SpawnMarkerView : MarkerView
{
    private const float Size = 36f;

    private readonly Label _name;
    private readonly Label _value;

    public SpawnMarkerView(RectTransform parent) : base(parent, "PC_SpawnMarker", Size, 3f)
    {
        _name = Caption(Rect, "name", -Size / 2f - 6f, 12f);
        _value = Caption(Rect, "value", -Size / 2f - 22f, 12f);
    }

    /// <summary>A null pie hides the ring.</summary>
    public void Set(Sprite? portrait, Color tint, Color nameColor, string name, string value, Color valueColor, float? pie,
        bool unknown = false)
    {
        Portrait.Set(portrait, tint, true, unknown);
        Portrait.SetProgress(pie);
        _name.LocalizedValue = name;
        _name.Color = unknown ? Theme.Dim : nameColor;
        _value.Value = value;
        _value.Color = valueColor;
    }

    // A line of text centred under the portrait, its top at y from the marker's middle.
    internal static Label Caption(RectTransform parent, string name, float y, float size)
    {
        var label = HudFactory.Label(name, parent, size, Color.white, Align.Center, bold: true);
        label.Text.extraPadding = true;
        label.Text.outlineWidth = 0.25f;
        label.Text.outlineColor = new Color32(0, 0, 0, 255);
        label.Rect.pivot = new Vector2(0.5f, 1f);
        label.Rect.sizeDelta = new Vector2(160f, size + 4f);
        label.Rect.anchoredPosition = new Vector2(0f, y);
        return label;
    }
}

/// <summary>
/// An up monster off screen: an arrow at the edge pointing its way, its portrait, and its name and
/// distance on the side toward the screen.
/// </summary>
internal sealed class EdgeArrowView : MarkerView
{
    private const float Size = 30f;

    private readonly RectTransform _arrow;
    private readonly Label _name;
    private readonly Label _text;

    public EdgeArrowView(RectTransform parent) : base(parent, "PC_EdgeArrow", Size, 0f)
    {
        _arrow = HudFactory.Tinted("arrow", Rect, Icons.Arrow, Theme.Ready).rectTransform;
        _arrow.sizeDelta = new Vector2(16f, 16f);
        _name = SpawnMarkerView.Caption(Rect, "name", 8f, 12f);
        _text = SpawnMarkerView.Caption(Rect, "distance", -8f, 11f);
    }

    /// <summary>
    /// The arrow turns to the direction (degrees from +x, counter-clockwise) just outside the
    /// portrait; the texts go on the side toward the screen's middle.
    /// </summary>
    public void Aim(float degrees, bool leftHalf)
    {
        var radians = degrees * Mathf.Deg2Rad;
        var reach = Size / 2f + 10f;
        _arrow.anchoredPosition = new Vector2(Mathf.Cos(radians), Mathf.Sin(radians)) * reach;
        // The arrow icon points up, so it turns 90 degrees less.
        _arrow.localRotation = Quaternion.Euler(0f, 0f, degrees - 90f);
        foreach (var label in new[] { _name, _text })
        {
            label.Text.alignment = leftHalf ? Il2CppTMPro.TextAlignmentOptions.Left : Il2CppTMPro.TextAlignmentOptions.Right;
            label.Rect.pivot = new Vector2(leftHalf ? 0f : 1f, 0.5f);
            label.Rect.anchoredPosition = new Vector2(leftHalf ? Size / 2f + 6f : -Size / 2f - 6f, label.Rect.anchoredPosition.y);
        }
    }

    public void Show(Sprite? portrait, Color tint, Color nameColor, string name, string text, bool unknown = false)
    {
        Portrait.Set(portrait, tint, false, unknown);
        _name.LocalizedValue = name;
        _name.Color = unknown ? Theme.Dim : nameColor;
        _text.Value = text;
    }
}
