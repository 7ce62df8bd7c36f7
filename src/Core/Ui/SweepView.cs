using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Core.Ui;

/// <summary>
/// A radial sweep over an icon showing how much of a span remains, with a thin edge drawn where the
/// fill is cut.
/// </summary>
public sealed class SweepView
{
    private readonly Image _wedge;
    private readonly RectTransform _area;
    private readonly RectTransform _edge;
    /// <summary>
    /// Starts at -1 so the constructor's Set(0) is not skipped as unchanged.
    /// </summary>
    private float _shown = -1f;

    private const float EdgeWidth = 1.5f;
    private static readonly Color EdgeColor = new(1f, 0.86f, 0.55f, 0.8f);

    public SweepView(RectTransform parent, float inset, Color wedge)
    {
        _wedge = HudFactory.Box("sweep", parent, wedge);
        _area = HudFactory.Stretch(_wedge, new Vector2(inset, inset), new Vector2(-inset, -inset));
        _wedge.type = Image.Type.Filled;
        _wedge.fillMethod = Image.FillMethod.Radial360;
        _wedge.fillOrigin = (int)Image.Origin360.Top;
        _wedge.fillClockwise = true;

        Image edge = HudFactory.Box("edge", _area, EdgeColor);
        _edge = edge.rectTransform;
        _edge.anchorMin = _edge.anchorMax = new Vector2(0.5f, 0.5f);
        // A pivot at the bottom centre makes the strip grow outward from the centre and turn about
        // it.
        _edge.pivot = new Vector2(0.5f, 0f);
        _edge.anchoredPosition = Vector2.zero;

        Set(0);
    }

    // The edge is shown only while the fill actually cuts the wedge, as a strip from the centre that
    // reaches the border of the area along the cut.
    public void Set(float remaining)
    {
        // Exact comparison lets per-frame calls with an unchanged value skip all layout work.
        if (remaining == _shown) return;
        _shown = remaining;
        bool on = remaining > 0f;
        _wedge.enabled = on;
        // At 0 nothing is drawn, and at 1 the disc is whole, so there is no cut edge to show.
        bool cut = on && remaining < 1f;
        if (_edge.gameObject.activeSelf != cut) _edge.gameObject.SetActive(cut);
        if (!on) return;

        _wedge.fillAmount = remaining;
        if (!cut) return;

        float degrees = remaining * 360f;
        float radians = degrees * Mathf.Deg2Rad;
        // Distance from the centre to the square's border along the cut: half / max(|sin|, |cos|).
        // At 45° this is half / 0.707, so it reaches the corner. A non-square area uses its
        // shorter side.
        float radial = Mathf.Min(_area.rect.width, _area.rect.height) / 2f
            / Mathf.Max(Mathf.Abs(Mathf.Sin(radians)), Mathf.Abs(Mathf.Cos(radians)));
        _edge.sizeDelta = new Vector2(EdgeWidth, radial);
        // Negative, because a positive z angle turns counter-clockwise while the fill runs
        // clockwise from the top.
        _edge.localRotation = Quaternion.Euler(0f, 0f, -degrees);
    }
}
