// Stand-in for Unity's Input System: Mouse.current and Keyboard.current are devices the host presses and
// moves; wasPressedThisFrame and wasReleasedThisFrame follow from the frame edges the loader marks.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Only ten keys, in this order, unlike the Input System's Key enum, which covers the whole
    /// keyboard with its own numbering.
    /// </summary>
    public enum Key { LeftShift, RightShift, LeftAlt, RightAlt, F7, F8, F9, F10, F11, F12 }

    public class InputSettings
    {
        public enum ScrollDeltaBehavior { UniformAcrossAllPlatforms, KeepPlatformSpecificInputRange }
        public ScrollDeltaBehavior scrollDeltaBehavior { get; set; }
    }

    public static class InputSystem
    {
        public static InputSettings settings { get; } = new();

        /// <summary>Ends a frame: the buttons' edges are measured from here, and the wheel comes to rest.</summary>
        internal static void EndFrame()
        {
            Mouse.current.leftButton.EndFrame();
            Mouse.current.scroll.Set(Vector2.zero);
            foreach (var key in Keyboard.current.Keys) key.EndFrame();
            foreach (var button in Gamepad.current.Buttons) button.EndFrame();
        }
    }

    public class Mouse
    {
        /// <summary>
        /// Always a device here, while the Input System gives null when no mouse is connected.
        /// </summary>
        public static Mouse current { get; } = new();
        public Vector2Control position { get; } = new();
        public Vector2Control scroll { get; } = new();
        public ButtonControl leftButton { get; } = new();
    }

    public class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> _keys = new();
        public static Keyboard current { get; } = new();
        internal IEnumerable<KeyControl> Keys => _keys.Values;

        public KeyControl this[Key key] => _keys.TryGetValue(key, out var control) ? control : _keys[key] = new KeyControl();
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];
    }

    public class Gamepad
    {
        /// <summary>
        /// Always a device here, while the Input System gives null when no gamepad is connected.
        /// </summary>
        public static Gamepad current { get; } = new();
        public DpadControl dpad { get; } = new();
        public ButtonControl buttonSouth { get; } = new();
        internal IEnumerable<ButtonControl> Buttons => new[] { dpad.up, dpad.down, dpad.left, dpad.right, buttonSouth };
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private bool _down;
        private bool _downBefore;

        public bool isPressed => _down;
        public bool wasPressedThisFrame => _down && !_downBefore;
        public bool wasReleasedThisFrame => !_down && _downBefore;

        /// <summary>The host's hand on the button.</summary>
        public void Press() => _down = true;
        public void Release() => _down = false;

        internal void EndFrame() => _downBefore = _down;
    }

    public class KeyControl : ButtonControl { }

    public class DpadControl
    {
        public ButtonControl up { get; } = new();
        public ButtonControl down { get; } = new();
        public ButtonControl left { get; } = new();
        public ButtonControl right { get; } = new();
    }

    public class Vector2Control
    {
        private Vector2 _value;
        public Vector2 ReadValue() => _value;

        /// <summary>The host moves the pointer or turns the wheel.</summary>
        public void Set(Vector2 value) => _value = value;
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The module the game's event system reads its input through: the gamepad's pad moves the selection.</summary>
    public class InputSystemUIInputModule : EventSystems.UIBehaviour
    {
        /// <summary>
        /// Only a D-pad press moves the selection, one step per press; the Input System's module
        /// also reads the pointer, submit and cancel, and repeats held moves.
        /// </summary>
        private void Update()
        {
            var system = GetComponent<EventSystems.EventSystem>();
            var selected = system?.currentSelectedGameObject?.GetComponent<UnityEngine.UI.Selectable>();
            if (selected == null) return;
            var pad = Gamepad.current.dpad;
            var next = pad.up.wasPressedThisFrame ? selected.navigation.selectOnUp
                : pad.down.wasPressedThisFrame ? selected.navigation.selectOnDown
                : pad.left.wasPressedThisFrame ? selected.navigation.selectOnLeft
                : pad.right.wasPressedThisFrame ? selected.navigation.selectOnRight
                : null;
            if (next != null) system.SetSelectedGameObject(next.gameObject);
        }
    }
}
