// Stand-in for Unity UI (uGUI) and its event system: graphics keep what the mod sets, and RaycastAll returns
// the active raycast-target graphics under the pointer, top-most first.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public class Graphic : EventSystems.UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum Origin360 { Bottom, Right, Top, Left }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public FillMethod fillMethod { get; set; }
        public int fillOrigin { get; set; }
        public float fillAmount { get; set; } = 1f;
        public bool fillClockwise { get; set; } = true;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class RectMask2D : EventSystems.UIBehaviour { }

    public class Mask : EventSystems.UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public class GraphicRaycaster : EventSystems.UIBehaviour { }

    public class Shadow : EventSystems.UIBehaviour
    {
        public Color effectColor { get; set; }
        public Vector2 effectDistance { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class PointerEventData
    {
        /// <summary>
        /// The event system argument is ignored in this stub; Unity's event data keeps it.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> Systems = new();

        public static EventSystem current => Systems.LastOrDefault(s => s != null && s.isActiveAndEnabled);

        internal override void Awake() => Systems.Add(this);

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// This stub only stores the object; Unity also sends deselect and select events to the old
        /// and new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        /// <summary>The top-most raycast target under a screen point.</summary>
        internal GameObject TopAt(Vector2 point)
        {
            var hits = new Il2CppSystem.Collections.Generic.List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = point }, hits);
            return hits.Count > 0 ? hits[0].gameObject : null;
        }

        /// <summary>
        /// Canvases later in sorting order, then later created, lie on top; inside a canvas a later sibling
        /// lies above an earlier one and a child above its parent.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, Il2CppSystem.Collections.Generic.List<RaycastResult> raycastResults)
        {
            // Unlike Unity, this stub does not clear the results list first and does not need a
            // GraphicRaycaster on a canvas: every root canvas is searched.
            var drawn = new List<UI.Graphic>();
            void Walk(Transform t)
            {
                if (!t.gameObject.activeInHierarchy) return;
                drawn.AddRange(t.gameObject.Components.OfType<UI.Graphic>());
                foreach (var child in t.Children) Walk(child);
            }
            var roots = Object.FindObjectsOfType<Canvas>().Where(c => c.IsRoot)
                .OrderBy(c => c.sortingOrder).ThenBy(c => c.GetInstanceID());
            foreach (var canvas in roots) Walk(canvas.transform);
            for (var i = drawn.Count - 1; i >= 0; i--)
            {
                var graphic = drawn[i];
                if (graphic.enabled && graphic.raycastTarget
                    && RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position)
                    && !Masked(graphic.transform, eventData.position))
                    raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject });
            }
        }

        // A RectMask2D above a graphic clips its hits to the mask's rect.
        private static bool Masked(Transform t, Vector2 point)
        {
            for (; t != null; t = t.parent)
                if (t.gameObject.GetComponent<UI.RectMask2D>() != null
                    && !RectTransformUtility.RectangleContainsScreenPoint((RectTransform)t, point))
                    return true;
            return false;
        }
    }
}
