// Stand-in for Unity UI's controls and events: a Button calls its listeners when clicked, a Selectable
// holds its gamepad navigation, a GridLayoutGroup places its active children in cells, and the event
// system keeps the selection that the gamepad moves.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace UnityEngine.Events
{
    public sealed class UnityAction
    {
        private readonly Action _action;
        private UnityAction(Action action) => _action = action;
        public static implicit operator UnityAction(Action action) => new(action);
        internal void Invoke() => _action();
    }

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke() { foreach (var listener in _listeners.ToList()) listener.Invoke(); }
    }
}

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint }
        public Transition transition { get; set; } = Transition.ColorTint;
        public Navigation navigation { get; set; }
        public bool interactable { get; set; } = true;
        public bool IsInteractable() => interactable;
    }

    /// <summary>Clicked when the pointer is pressed over it, on top, or when it is selected and the gamepad's south button goes down.</summary>
    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new();

        private void Update()
        {
            if (!interactable) return;
            var pointed = Mouse.current.leftButton.wasPressedThisFrame && EventSystem.current is { } system
                && system.TopAt(Mouse.current.position.ReadValue()) is { } top && top.transform.IsChildOf(transform);
            var pressed = Gamepad.current.buttonSouth.wasPressedThisFrame && EventSystem.current?.currentSelectedGameObject == gameObject;
            if (pointed || pressed) onClick.Invoke();
        }
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize { get; set; } = new(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;

        /// <summary>Places the active children in rows from the top left, as the layout pass does each frame.</summary>
        internal void Layout()
        {
            var width = ((RectTransform)transform).rect.width;
            var columns = constraint == Constraint.FixedColumnCount
                ? constraintCount
                : Math.Max(1, (int)((width + spacing.x) / (cellSize.x + spacing.x)));
            var i = 0;
            foreach (var child in transform.Children.OfType<RectTransform>().Where(c => c.gameObject.activeSelf))
            {
                child.anchorMin = child.anchorMax = child.pivot = new Vector2(0f, 1f);
                child.sizeDelta = cellSize;
                child.anchoredPosition = new Vector2(i % columns * (cellSize.x + spacing.x), -(i / columns) * (cellSize.y + spacing.y));
                i++;
            }
        }
    }
}
