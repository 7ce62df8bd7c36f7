using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Core.Ui;

/// <summary>
/// The mod's screen layers, each on its own overlay canvas so that a layer on top blocks the pointer
/// for the ones below: world markers, then panels, then windows. Kept across scene loads.
/// </summary>
public static class Overlay
{
    // Above the game's HUD; the game's own tooltip stays above these.
    private const int FirstSortingOrder = 20;
    // The panels are laid out for a 1080-pixel-high screen and scaled to others.
    private const float ReferenceHeight = 1080f;

    private static readonly List<GameObject> Roots = new();
    private static Canvas? _panels;

    public static RectTransform Markers { get; private set; } = null!;
    public static RectTransform Panels { get; private set; } = null!;
    public static RectTransform Windows { get; private set; } = null!;

    /// <summary>Screen pixels per canvas unit of the panels and windows.</summary>
    public static float PanelScale => _panels != null ? _panels.scaleFactor : 1f;

    /// <summary>The panels' canvas in its own units.</summary>
    public static Vector2 CanvasSize => Panels != null ? Panels.rect.size : Vector2.zero;

    public static void Create()
    {
        if (Roots.Count > 0) return;
        Markers = (RectTransform)Layer("PC_Markers", 1f).transform;
        _panels = Layer("PC_Panels", Mathf.Max(1f, Screen.height / ReferenceHeight));
        Panels = (RectTransform)_panels.transform;
        Windows = (RectTransform)Layer("PC_Windows", _panels.scaleFactor).transform;
    }

    public static void Dispose()
    {
        foreach (var root in Roots)
            if (root != null) UnityEngine.Object.Destroy(root);
        Roots.Clear();
        _panels = null;
        Markers = Panels = Windows = null!;
    }

    private static Canvas Layer(string name, float scale)
    {
        var root = new GameObject(name, typeof(RectTransform));
        UnityEngine.Object.DontDestroyOnLoad(root);
        var canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = FirstSortingOrder + Roots.Count;
        canvas.scaleFactor = scale;
        // 100, as the sprites are made, so a sliced corner keeps the size Shapes gives it.
        canvas.referencePixelsPerUnit = 100f;
        root.AddComponent<GraphicRaycaster>();
        Roots.Add(root);
        return canvas;
    }
}
