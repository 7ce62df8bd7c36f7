using System;
using System.Collections.Generic;
using MelonLoader;
using PocketCompendium.Core.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Core.Ui;

// Owns a Panel's canvas and presentation: position, dragging, resizing, scale, and a keep-onscreen rule.
// Dragging starts from the drag handles and only from them. A grip in the lower-right corner appears while the pointer
// is over an unlocked panel and serves as the resize handle. PanelHost is generic, and knows nothing about any
// particular panel; each panel decides which handles and which content its host manages.
public enum PanelResize
{
    /// <summary>
    /// Resizing changes the stored width and, while ResizesHeight is set, the stored height. The
    /// scale stays 1.
    /// </summary>
    Reflow,
    /// <summary>
    /// Resizing changes only the stored scale, which is kept between 0.6 and 2. The size comes from
    /// the content.
    /// </summary>
    Scale
}

public sealed class PanelHost
{
    private enum Mode
    {
        Idle,
        Dragging,
        Resizing
    }

    /// <summary>
    /// A host is added when it is constructed and never removed, so ResetAll also resets the stored
    /// values of destroyed panels.
    /// </summary>
    private static readonly List<PanelHost> Hosts = new();

    private const float GripSize = 12f;
    private const float EdgeMargin = 4f;
    /// <summary>
    /// This is measured in the panel's own units and is multiplied by its scale before use.
    /// </summary>
    private const float VisibleHeader = 40f;
    private const float MinScale = 0.6f;
    private const float MaxScale = 2.0f;

    private readonly SettingsPage _page;
    private readonly MelonPreferences_Entry<float> _x;
    private readonly MelonPreferences_Entry<float> _y;
    private readonly MelonPreferences_Entry<float> _width;
    private readonly MelonPreferences_Entry<float> _height;
    private readonly MelonPreferences_Entry<float> _scale;
    private readonly MelonPreferences_Entry<bool> _locked;

    private readonly Vector2 _defaultPosition;
    private readonly Vector2 _defaultSize;
    private readonly Vector2 _minSize;
    private readonly Vector2 _maxSize;

    private GameObject? _root;
    private Mode _mode;
    private Vector2 _grab;
    private Vector2 _startSize;
    private float _startScale;
    private Image? _grip;

    // When cleared, resizing a reflowing panel changes only its width and leaves the stored height alone.
    public bool ResizesHeight { get; set; } = true;

    public PanelHost(
        SettingsPage page,
        string name,
        PanelResize resize,
        Vector2 defaultPosition,
        Vector2 defaultSize,
        Vector2 minSize,
        Vector2 maxSize)
    {
        _page = page;
        Name = name;
        Resize = resize;
        _defaultPosition = defaultPosition;
        _defaultSize = defaultSize;
        _minSize = minSize;
        _maxSize = maxSize;

        // Keys are built from the name, so two hosts with one name on the same page share their
        // stored values.
        _x = page.Stored(name + "X", defaultPosition.x);
        _y = page.Stored(name + "Y", defaultPosition.y);
        _width = page.Stored(name + "Width", defaultSize.x);
        _height = page.Stored(name + "Height", defaultSize.y);
        _scale = page.Stored(name + "Scale", 1f);
        _locked = page.Stored(name + "Locked", false);

        Hosts.Add(this);
    }

    public string Name { get; }
    public PanelResize Resize { get; }
    public RectTransform Rect { get; private set; } = null!;
    public bool Exists => _root != null;

    public bool Locked
    {
        get => _locked.Value;
        set
        {
            if (_locked.Value == value)
            {
                return;
            }

            _locked.Value = value;
            _page.Save();
        }
    }

    public bool EffectivelyLocked => _locked.Value || LockAll();

    public float Width => Mathf.Clamp(_width.Value, _minSize.x, _maxSize.x);

    // The tallest the panel is allowed to grow. Content is fitted underneath this rather than being stretched out to it.
    public float MaxHeight => Mathf.Clamp(_height.Value, _minSize.y, _maxSize.y);

    public bool Moving => _mode != Mode.Idle;

    // Consulted every time the lock is checked, so a change takes effect at once.
    public static Func<bool> LockAll { get; set; } = () => false;

    public void Create()
    {
        if (_root != null)
        {
            return;
        }

        _root = HudFactory.Rect("PC_" + _page.Id + Name, Overlay.Panels);
        Rect = _root.GetComponent<RectTransform>();
        Rect.anchorMin = new Vector2(0.5f, 0.5f);
        Rect.anchorMax = new Vector2(0.5f, 0.5f);
        // The anchor is at the canvas centre and the pivot is top-left, so the stored X and Y are
        // the top-left corner measured from the centre, as PanelPlacement expects.
        Rect.pivot = new Vector2(0f, 1f);
        Rect.anchoredPosition = new Vector2(_x.Value, _y.Value);
        // A scaling panel has zero size until SetContentWidth and SetHeight give it one.
        Rect.sizeDelta = new Vector2(Resize == PanelResize.Reflow ? Width : 0f, 0f);
        Rect.localScale = Vector3.one * (Resize == PanelResize.Scale ? Mathf.Clamp(_scale.Value, MinScale, MaxScale) : 1f);

        _grip = HudFactory.Tinted("grip", _root.transform, Shapes.Triangle, Theme.Dim);
        var rect = _grip.rectTransform;
        rect.anchorMin = new Vector2(1f, 0f);
        rect.anchorMax = new Vector2(1f, 0f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = new Vector2(GripSize, GripSize);
        rect.anchoredPosition = new Vector2(-7f, 7f);
        rect.localRotation = Quaternion.Euler(0f, 0f, -135f);
        _grip.raycastTarget = true;
        _grip.gameObject.SetActive(false);
    }

    // Hiding a panel also ends any drag or resize in progress.
    public void SetVisible(bool visible)
    {
        if (_root != null && _root.activeSelf != visible)
        {
            _root.SetActive(visible);
        }

        if (!visible)
        {
            // A move cut short here skips the save in Update, so the stored position keeps its
            // earlier value.
            _mode = Mode.Idle;
        }
    }

    // Sets the panel's height once its content has been laid out; a reflowing panel keeps its chosen width.
    public void SetHeight(float height)
    {
        if (Rect == null)
        {
            return;
        }

        var width = Resize == PanelResize.Reflow ? Width : Rect.sizeDelta.x;
        Rect.sizeDelta = new Vector2(width, height);
    }

    // Fits the panel to its content, never wider than the width the user has chosen.
    public void SetFittedSize(float width, float height)
    {
        if (Rect == null)
        {
            return;
        }

        Rect.sizeDelta = new Vector2(Mathf.Min(width, Width), height);
    }

    public void SetContentWidth(float width)
    {
        if (Rect == null || Resize != PanelResize.Scale)
        {
            return;
        }

        Rect.sizeDelta = new Vector2(width, Rect.sizeDelta.y);
    }

    // The grip is hidden for a locked panel rather than shown disabled, and only appears while the pointer is over the
    // panel or a resize is under way.
    public void UpdateGrip()
    {
        if (_root == null || !_root.activeInHierarchy)
        {
            return;
        }

        var showGrip = !EffectivelyLocked && (_mode == Mode.Resizing || Pointer.Over(Rect));
        if (_grip!.gameObject.activeSelf != showGrip)
        {
            _grip.gameObject.SetActive(showGrip);
            if (showGrip)
            {
                // Moved last so it draws over content added after it and is hit first.
                _grip.transform.SetAsLastSibling();
            }
        }

        if (_mode == Mode.Idle && showGrip && Pointer.Pressed && Pointer.Over(_grip.rectTransform))
        {
            // Claiming keeps other elements from taking this press. Once the mode is Resizing,
            // Update starts no drag.
            Pointer.Claim();
            _mode = Mode.Resizing;
            _grab = Pointer.Position;
            // A reflowing panel grows from its laid-out height, not from the stored maximum.
            _startSize = Resize == PanelResize.Reflow ? Rect.sizeDelta : new Vector2(Width, MaxHeight);
            _startScale = Rect.localScale.x;
        }
    }

    public void Update(IReadOnlyList<RectTransform> dragHandles)
    {
        if (_root == null || !_root.activeInHierarchy)
        {
            return;
        }

        if (_mode == Mode.Idle && !EffectivelyLocked && Pointer.Pressed)
        {
            StartDrag(dragHandles);
        }

        if (_mode == Mode.Dragging && Pointer.Held)
        {
            // Screen pixels become canvas units: with PanelScale 2, a 10-pixel move shifts the
            // panel by 5. The grab point moves too, so each frame adds only its own movement.
            Rect.anchoredPosition += (Pointer.Position - _grab) / Overlay.PanelScale;
            _grab = Pointer.Position;
        }
        else if (_mode == Mode.Resizing && Pointer.Held)
        {
            // Unlike dragging, this delta runs from the press point and is applied to the starting
            // size or scale.
            ResizeTo((Pointer.Position - _grab) / Overlay.PanelScale);
        }

        if (_mode != Mode.Idle && !Pointer.Held)
        {
            _mode = Mode.Idle;
            // The position is clamped before it is saved, so the saved position is the clamped
            // one.
            KeepOnScreen();
            Save();
            return;
        }

        if (_mode == Mode.Idle)
        {
            // This runs every idle frame, so a panel is pulled back when the canvas shrinks or its
            // content grows. The result is not saved.
            KeepOnScreen();
        }
    }

    private void StartDrag(IReadOnlyList<RectTransform> dragHandles)
    {
        foreach (var handle in dragHandles)
        {
            if (Pointer.Over(handle))
            {
                Pointer.Claim();
                _mode = Mode.Dragging;
                _grab = Pointer.Position;
                return;
            }
        }
    }

    private void ResizeTo(Vector2 delta)
    {
        if (Resize == PanelResize.Reflow)
        {
            _width.Value = Mathf.Clamp(_startSize.x + delta.x, _minSize.x, _maxSize.x);
            if (ResizesHeight)
            {
                // Screen y grows upward and the grip is at the bottom, so dragging down 30 gives
                // delta.y of -30 and adds 30 to the height.
                _height.Value = Mathf.Clamp(_startSize.y - delta.y, _minSize.y, _maxSize.y);
            }

            return;
        }

        // At least 1, so a zero width cannot divide by zero. Dragging one unscaled width to the
        // right adds 1 to the scale: with width 200 and delta.x 100, a scale of 1.0 becomes 1.5.
        var width = Mathf.Max(1f, Rect.sizeDelta.x);
        var scale = Mathf.Clamp(_startScale + delta.x / width, MinScale, MaxScale);
        _scale.Value = scale;
        Rect.localScale = Vector3.one * scale;
    }

    // Sizes are multiplied by the panel's scale so the check works in canvas units whatever the scale.
    public void KeepOnScreen()
    {
        if (Rect == null)
        {
            return;
        }

        var screen = Overlay.CanvasSize;
        var scale = Rect.localScale.x;
        var position = Rect.anchoredPosition;
        var kept = PanelPlacement.KeepVisible(
            position.x,
            position.y,
            screen.x,
            screen.y,
            Rect.sizeDelta.x * scale,
            Rect.sizeDelta.y * scale,
            VisibleHeader * scale,
            EdgeMargin
        );
        if (!Mathf.Approximately(kept.X, position.x) || !Mathf.Approximately(kept.Y, position.y))
        {
            Rect.anchoredPosition = new Vector2(kept.X, kept.Y);
        }
    }

    public void Destroy()
    {
        if (_root != null)
        {
            UnityEngine.Object.Destroy(_root);
        }

        _root = null;
        // Clearing Rect makes the size setters and KeepOnScreen return early until Create runs
        // again.
        Rect = null!;
        _grip = null;
        _mode = Mode.Idle;
    }

    // Returns every panel to its default place, size and scale, and unlocks it.
    public static void ResetAll()
    {
        foreach (var host in Hosts)
        {
            host.Reset();
        }
    }

    private void Reset()
    {
        _x.Value = _defaultPosition.x;
        _y.Value = _defaultPosition.y;
        _width.Value = _defaultSize.x;
        _height.Value = _defaultSize.y;
        _scale.Value = 1f;
        _locked.Value = false;
        _page.Save();

        // Stored values are reset and saved even when the panel has no canvas, and they take
        // effect when it is created.
        if (Rect == null)
        {
            return;
        }

        Rect.anchoredPosition = _defaultPosition;
        Rect.localScale = Vector3.one;
        if (Resize == PanelResize.Reflow)
        {
            // The height is left for the next SetHeight from the content.
            Rect.sizeDelta = new Vector2(Width, Rect.sizeDelta.y);
        }
    }

    private void Save()
    {
        _x.Value = Rect.anchoredPosition.x;
        _y.Value = Rect.anchoredPosition.y;
        _page.Save();
    }
}
