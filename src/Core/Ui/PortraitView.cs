/*
 * Both views build all their child images once in the constructor, and their setters afterwards
 * only change colours, sprites, fill amounts and enabled flags. Siblings created later draw over
 * earlier ones. For the square view, that order is frame, inset background, image, sweep, then the
 * hidden corner marker. For the round view, it is glow, dark edge, optional ring track and ring,
 * frame, then a masked backdrop holding the image and the sweep. Silhouette mode takes precedence
 * over the downed tint in both views.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Core.Ui;

// A square portrait inside a frame tinted in the tier colour, with a sweep over the image and a marker for a watched
// player.
public sealed class PortraitView
{
    // Black at three-quarter opacity.
    internal static readonly Color SweepColor = new(0f, 0f, 0f, 0.75f);

    // The opaque grey behind a silhouette.
    private static readonly Color SilhouetteBackground = new(0.16f, 0.18f, 0.22f, 1f);
    /// <summary>
    /// The grey tint given to the image of a downed player who is not shown as a silhouette.
    /// </summary>
    private static readonly Color Down = new(0.42f, 0.42f, 0.45f, 1f);

    private readonly Image _frame;
    private readonly Image _background;
    private readonly Image _portrait;
    private readonly SweepView _sweep;
    private readonly RectTransform _corner;

    /// <summary>
    /// size is the side of the square frame, and border insets the background, image and sweep on
    /// every side; size 40 with border 2 leaves a 36 by 36 image.
    /// </summary>
    public PortraitView(Transform parent, float size, float border)
    {
        _frame = HudFactory.Box("portrait", parent, Color.white);
        Rect = _frame.rectTransform;
        Rect.sizeDelta = new Vector2(size, size);

        _background = HudFactory.Box("background", Rect, Theme.IconBg);
        HudFactory.Stretch(_background, new Vector2(border, border), new Vector2(-border, -border));

        _portrait = HudFactory.Icon("image", Rect);
        HudFactory.Stretch(_portrait, new Vector2(border, border), new Vector2(-border, -border));

        _sweep = new SweepView(Rect, border, SweepColor);

        // A gold diamond centred on the top-right corner marks a watched player; the black square behind it outlines it.
        var cornerSize = Mathf.Round(size * 0.22f);
        // With size 40, cornerSize rounds 8.8 to 9, the black square is 11 wide, and offset is 11
        // × 0.7071 × 0.5 ≈ 3.89, moving the rotated square's centre that far in from each edge.
        var offset = (cornerSize + 2f) * 0.7071f * 0.5f;
        _corner = HudFactory.Box("watched", Rect, Color.black).rectTransform;
        _corner.anchorMin = _corner.anchorMax = new Vector2(1f, 1f);
        _corner.pivot = new Vector2(0.5f, 0.5f);
        _corner.sizeDelta = new Vector2(cornerSize + 2f, cornerSize + 2f);
        _corner.anchoredPosition = new Vector2(-offset, -offset);
        _corner.localRotation = Quaternion.Euler(0f, 0f, 45f);
        // Insetting the gold box by one unit on each side leaves a one-unit black outline, and the
        // extra 2 on the black square keeps the gold at cornerSize.
        HudFactory.Stretch(HudFactory.Box("gold", _corner, Theme.Golden), Vector2.one, -Vector2.one);
        _corner.gameObject.SetActive(false);
    }

    public RectTransform Rect { get; }

    // A downed player's image is greyed; a silhouette is drawn black on grey with a dim frame and no sweep.
    public void Set(Sprite? sprite, Color tier, bool down, float remaining, bool watched, bool silhouette)
    {
        if (_portrait.sprite != sprite)
        {
            _portrait.sprite = sprite!;
        }

        // A null sprite disables the image so only the background shows through the frame.
        _portrait.enabled = sprite != null;
        _frame.color = silhouette ? Theme.Dim : tier;
        _background.color = silhouette ? SilhouetteBackground : Theme.IconBg;
        _portrait.color = silhouette ? Color.black : down ? Down : Color.white;
        // A silhouette always passes 0 to the sweep, whatever remaining is.
        _sweep.Set(silhouette ? 0f : remaining);
        // SetActive is only called when the watched state actually changes.
        if (_corner.gameObject.activeSelf != watched)
        {
            _corner.gameObject.SetActive(watched);
        }
    }
}

// A round portrait: a dark edge, an optional progress ring filled clockwise from the top, a disc frame, and the image
// masked to a disc with a radial sweep over it. A glow behind everything can be switched on.
public sealed class RoundPortraitView
{
    private static readonly Color RingTrack = new(0.04f, 0.05f, 0.06f, 0.75f);
    private static readonly Color Down = new(0.48f, 0.48f, 0.52f, 1f);
    private static readonly Color Edge = new(0f, 0f, 0f, 0.75f);
    private static readonly Color SweepColor = new(0f, 0f, 0f, 0.62f);
    private static readonly Color SilhouetteBackdrop = new(0.16f, 0.18f, 0.22f, 1f);

    private readonly Image _glow;
    private readonly Image? _ringTrack;
    private readonly Image? _ring;
    private readonly Image _frame;
    private readonly Image _backdrop;
    private readonly Image _portrait;
    private readonly Image _sweep;

    public RoundPortraitView(Transform parent, float size, float frame, float ring)
    {
        // The ring widens the view on both sides; size 48 with ring 3 gives a diameter of 54.
        var diameter = size + 2f * ring;
        Rect = HudFactory.Rect("roundPortrait", parent).GetComponent<RectTransform>();
        Rect.sizeDelta = new Vector2(diameter, diameter);

        // Created first so it draws behind everything, at 1.9 times the diameter and hidden until
        // SetGlow turns it on.
        _glow = HudFactory.Tinted("glow", Rect, Shapes.Glow, new Color(1f, 0.843f, 0f, 0.55f));
        _glow.rectTransform.sizeDelta = new Vector2(diameter * 1.9f, diameter * 1.9f);
        _glow.enabled = false;

        var edge = HudFactory.Tinted("edge", Rect, Shapes.Disc, Edge);
        // Two units wider than the diameter, this leaves a one-unit dark rim around the outermost
        // disc.
        edge.rectTransform.sizeDelta = new Vector2(diameter + 2f, diameter + 2f);

        // With ring at 0, neither ring image exists and SetProgress returns without doing
        // anything.
        if (ring > 0f)
        {
            _ringTrack = HudFactory.Tinted("ringTrack", Rect, Shapes.Disc, RingTrack);
            _ringTrack.rectTransform.sizeDelta = new Vector2(diameter, diameter);

            _ring = HudFactory.Tinted("ring", Rect, Shapes.Disc, Theme.Ready);
            _ring.rectTransform.sizeDelta = new Vector2(diameter, diameter);
            _ring.type = Image.Type.Filled;
            _ring.fillMethod = Image.FillMethod.Radial360;
            _ring.fillOrigin = (int)Image.Origin360.Top;
            _ring.fillClockwise = true;
            _ring.preserveAspect = false;
        }

        _frame = HudFactory.Tinted("frame", Rect, Shapes.Disc, Color.white);
        _frame.rectTransform.sizeDelta = new Vector2(size, size);

        _backdrop = HudFactory.Tinted("mask", Rect, Shapes.Disc, Theme.IconBg);
        // Shrinking the backdrop by frame on each side lets the frame disc show as a band frame
        // units wide; size 48 with frame 3 gives a 42-unit backdrop.
        _backdrop.rectTransform.sizeDelta = new Vector2(size - 2f * frame, size - 2f * frame);
        // The mask clips the image and sweep to the backdrop's disc, and showMaskGraphic keeps the
        // backdrop itself visible behind a transparent or missing image.
        _backdrop.gameObject.AddComponent<Mask>().showMaskGraphic = true;

        _portrait = HudFactory.Icon("image", _backdrop.rectTransform);
        HudFactory.Stretch(_portrait, Vector2.zero, Vector2.zero);
        _portrait.preserveAspect = false;

        _sweep = HudFactory.Box("sweep", _backdrop.rectTransform, SweepColor);
        HudFactory.Stretch(_sweep, Vector2.zero, Vector2.zero);
        _sweep.type = Image.Type.Filled;
        _sweep.fillMethod = Image.FillMethod.Radial360;
        _sweep.fillOrigin = (int)Image.Origin360.Top;
        _sweep.fillClockwise = true;
        _sweep.enabled = false;
    }

    public RectTransform Rect { get; }

    public void Set(Sprite? sprite, Color frame, bool down, bool silhouette, float sweep = 0f)
    {
        if (_portrait.sprite != sprite)
        {
            _portrait.sprite = sprite!;
        }

        _portrait.enabled = sprite != null;
        _portrait.color = silhouette ? Color.black : down ? Down : Color.white;
        _frame.color = silhouette ? Theme.Dim : frame;
        _backdrop.color = silhouette ? SilhouetteBackdrop : Theme.IconBg;
        // The fill amount is stored even while the sweep is hidden, so it is already set when the
        // sweep is next shown.
        _sweep.enabled = !silhouette && sweep > 0f;
        _sweep.fillAmount = sweep;
    }

    // Fills the ring clockwise from the top; null hides it.
    public void SetProgress(float? done)
    {
        if (_ring == null)
        {
            return;
        }

        // The track exists whenever the ring does, since both are created in the same branch.
        _ringTrack!.enabled = done != null;
        _ring.enabled = done != null;
        if (done is { } value)
        {
            // When hidden, the last fill amount is left in place.
            _ring.fillAmount = value;
        }
    }

    public void SetGlow(bool glow) => _glow.enabled = glow;
}
