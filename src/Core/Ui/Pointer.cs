using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using EventSystem = UnityEngine.EventSystems.EventSystem;

namespace PocketCompendium.Core.Ui;

// Reads the mouse through the Input System, and decides whether the pointer is over an element by asking the event
// system what lies on top.
public static class Pointer
{
    // Index 0 is the top-most hit.
    private static readonly Il2CppSystem.Collections.Generic.List<RaycastResult> Hits = new();
    /// <summary>
    /// This is the frame in which a press was claimed. It needs no reset, because a press lasts
    /// only one frame.
    /// </summary>
    private static int _claimedFrame = -1;

    private static GameObject? _top;
    private static int _topFrame = -1;
    private static EventSystem? _eventSystem;
    private static PointerEventData? _event;

    public static Vector2 Position => Mouse.current == null ? Vector2.zero : Mouse.current.position.ReadValue();

    public static bool Pressed => Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame && _claimedFrame != Time.frameCount;

    public static bool Held => Mouse.current != null && Mouse.current.leftButton.isPressed;

    public static bool Released => Mouse.current != null && Mouse.current.leftButton.wasReleasedThisFrame;

    // Scaled down to detents unless the deltas are already uniform across platforms.
    public static float Scroll
    {
        get
        {
            if (Mouse.current == null)
            {
                return 0f;
            }

            var raw = Mouse.current.scroll.ReadValue().y;
            // Dividing by 120 makes a raw 240 read as 2.
            return InputSystem.settings.scrollDeltaBehavior != InputSettings.ScrollDeltaBehavior.UniformAcrossAllPlatforms ? raw / 120f : raw;
        }
    }

    public static bool Shift =>
        Keyboard.current != null && (Keyboard.current.leftShiftKey.isPressed || Keyboard.current.rightShiftKey.isPressed);

    // Called by an element that took the press, so that no other element sees it as pressed in the same frame.
    public static void Claim() => _claimedFrame = Time.frameCount;

    // True when the pointer is inside the rectangle and the top-most element the event system hits belongs to the same
    // canvas. With nothing hit at all, or no canvas above the rectangle, the rectangle alone decides.
    public static bool Over(RectTransform? rect)
    {
        // An inactive rectangle is never treated as under the pointer, whatever lies on top.
        if (rect == null || !rect.gameObject.activeInHierarchy || !RectTransformUtility.RectangleContainsScreenPoint(rect, Position))
        {
            return false;
        }

        var top = TopElement();
        if (top == null)
        {
            return true;
        }

        var canvas = rect.GetComponentInParent<Canvas>();
        // Panels on one canvas never block each other here; only a hit on another canvas does.
        return canvas == null || top.transform.IsChildOf(canvas.transform);
    }

    public static bool Clicked(RectTransform? rect)
    {
        if (!Pressed || !Over(rect))
        {
            return false;
        }

        Claim();
        return true;
    }

    // Cached for the rest of the frame, since many elements ask in the same frame.
    private static GameObject? TopElement()
    {
        if (_topFrame == Time.frameCount)
        {
            return _top;
        }

        // The frame is stamped before the event system check, so a missing event system is also
        // cached as no hit for the rest of the frame.
        _topFrame = Time.frameCount;
        _top = null;

        var system = EventSystem.current;
        if (system == null)
        {
            return null;
        }

        // The event data is made once per event system and reused.
        if (_eventSystem != system)
        {
            _eventSystem = system;
            // The event data is remade when the current event system changes, since it is built
            // for one system.
            _event = new PointerEventData(system);
        }

        _event!.position = Position;
        Hits.Clear();
        system.RaycastAll(_event, Hits);
        if (Hits.Count > 0)
        {
            _top = Hits[0].gameObject;
        }

        return _top;
    }
}
