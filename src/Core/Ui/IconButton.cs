using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Core.Ui;

/// <summary>A borderless rounded square with a centred icon. This is
/// what the compass uses in place of its stray text glyphs. It sets its own colours every frame,
/// so its group needs no tint.</summary>
public sealed class IconButton
{
    private readonly Image _background;
    private readonly Image _icon;
    private Color _color = Theme.Control;

    public IconButton(Transform parent, Sprite icon, float size, float iconSize)
    {
        // Starts clear because Update sets the background colour every frame; raycastTarget lets
        // the square catch UI raycasts.
        _background = HudFactory.Sliced("iconButton", parent, Shapes.Rounded, Color.clear, 0.45f);
        _background.raycastTarget = true;
        Rect = _background.rectTransform;
        Rect.sizeDelta = new Vector2(size, size);

        _icon = HudFactory.Tinted("icon", Rect, icon, _color);
        _icon.rectTransform.sizeDelta = new Vector2(iconSize, iconSize);
    }

    public RectTransform Rect { get; }

    public Sprite Icon
    {
        set { if (_icon.sprite != value) _icon.sprite = value; }
    }

    /// <summary>Highlight it while its subject is on display — the compass's current-zone diamond.</summary>
    public bool Active { get; set; }

    /// <summary>Restyle for hover and the active state; true on the frame it is clicked.</summary>
    public bool Update()
    {
        bool hover = Pointer.Over(Rect);
        // Active outranks hover, so an active button keeps its highlight under the pointer.
        _background.color = Active ? Theme.ReadyBg : hover ? new Color(1f, 1f, 1f, 0.08f) : Color.clear;
        _color = Active ? Theme.Ready : hover ? Theme.Text : Theme.Control;
        _icon.color = _color;
        // A click is reported whether or not the button is active.
        return Pointer.Clicked(Rect);
    }
}
