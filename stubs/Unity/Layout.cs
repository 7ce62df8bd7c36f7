// Stand-in for Unity's UI layout: RectTransform computes its rect and screen corners from its parent's
// rect, anchors, pivot, sizeDelta, anchoredPosition and scale, up to a screen-space overlay Canvas.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public static class Screen
    {
        /// <summary>
        /// Settable, defaulting to 1920 by 1080; Unity's Screen.width and height are read-only and
        /// report the real window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public bool overridePixelPerfect { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;

        /// <summary>A canvas with no canvas above it lays itself over the whole screen.</summary>
        internal bool IsRoot => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new(100f, 100f);
        public Vector2 anchoredPosition { get; set; }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Mul(sizeDelta, pivot);
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Mul(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Mul(sizeDelta, Vector2.one - pivot);
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Mul(offset, pivot);
            }
        }

        private static Vector2 Mul(Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);

        /// <summary>
        /// Any root canvas is handled as a screen-space overlay whatever its renderMode, unlike
        /// Unity, where camera and world-space canvases follow a camera or their own transform.
        /// </summary>
        private Canvas RootCanvas => gameObject.GetComponent<Canvas>() is { IsRoot: true } canvas ? canvas : null;

        private Rect ParentRect => parent is RectTransform p ? p.rect : default;

        public Rect rect
        {
            get
            {
                var canvas = RootCanvas;
                var size = canvas != null
                    ? new Vector2(Screen.width, Screen.height) / canvas.scaleFactor
                    : Mul(anchorMax - anchorMin, ParentRect.size) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Where this rect's pivot lies in its parent's own space.</summary>
        private Vector2 PivotInParent()
        {
            var parentRect = ParentRect;
            var low = parentRect.min + Mul(parentRect.size, anchorMin);
            var high = parentRect.min + Mul(parentRect.size, anchorMax);
            return low + Mul(high - low, pivot) + anchoredPosition;
        }

        /// <summary>Total scale from this rect's space to screen pixels.</summary>
        internal float ScreenScale
        {
            get
            {
                var canvas = RootCanvas;
                if (canvas != null) return canvas.scaleFactor;
                return localScale.x * (parent is RectTransform p ? p.ScreenScale : 1f);
            }
        }

        /// <summary>A point of this rect's own space in screen pixels (y up, origin bottom-left).</summary>
        internal Vector2 ToScreen(Vector2 local)
        {
            var canvas = RootCanvas;
            if (canvas != null)
                return new Vector2(Screen.width, Screen.height) / 2f + local * canvas.scaleFactor;
            var inParent = PivotInParent() + new Vector2(local.x * localScale.x, local.y * localScale.y);
            return parent is RectTransform p ? p.ToScreen(inParent) : inParent;
        }

        public override Vector3 position => ToScreen(Vector2.zero);

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in screen pixels.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            // Corners here leave out localRotation, which Unity's GetWorldCorners applies.
            var r = rect;
            corners[0] = ToScreen(r.min);
            corners[1] = ToScreen(new Vector2(r.xMin, r.yMax));
            corners[2] = ToScreen(r.max);
            corners[3] = ToScreen(new Vector2(r.xMax, r.yMin));
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            var r = rect.rect;
            var low = rect.ToScreen(r.min);
            var high = rect.ToScreen(r.max);
            return screenPoint.x >= low.x && screenPoint.x <= high.x && screenPoint.y >= low.y && screenPoint.y <= high.y;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam,
            out Vector2 localPoint)
        {
            // Always true and ignores cam; Unity returns false when the screen point cannot reach
            // the rectangle's plane.
            localPoint = (screenPoint - rect.ToScreen(Vector2.zero)) / rect.ScreenScale;
            return true;
        }
    }
}
