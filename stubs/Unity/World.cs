// Stand-in for Unity's 2D world: the main camera (an orthographic view over world units), sprite renderers
// and sorting groups, and 2D colliders that Physics2D finds under a point.
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
    }

    public struct ContactFilter2D
    {
        public LayerMask layerMask;
    }

    /// <summary>An orthographic camera: the screen's middle looks at its position, each world unit is pixelsPerUnit pixels.</summary>
    public class Camera : Behaviour
    {
        public static Camera main { get; set; }
        public float pixelsPerUnit = 32f;
        // What it draws into, in pixels: the screen, or a texture such as the map's.
        public Vector2 targetSize = new(Screen.width, Screen.height);

        public Vector3 ScreenToWorldPoint(Vector3 screen) => new(
            transform.position.x + (screen.x - Screen.width / 2f) / pixelsPerUnit,
            transform.position.y + (screen.y - Screen.height / 2f) / pixelsPerUnit,
            screen.z);

        /// <summary>Where the point falls in the camera's view, 0 to 1 across each axis.</summary>
        public Vector3 WorldToViewportPoint(Vector3 world) => new(
            0.5f + (world.x - transform.position.x) * pixelsPerUnit / targetSize.x,
            0.5f + (world.y - transform.position.y) * pixelsPerUnit / targetSize.y,
            0f);

        public Vector3 WorldToScreenPoint(Vector3 world) => new(
            Screen.width / 2f + (world.x - transform.position.x) * pixelsPerUnit,
            Screen.height / 2f + (world.y - transform.position.y) * pixelsPerUnit,
            0f);
    }

    public class Renderer : Component
    {
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer { }

    /// <summary>A box of the given size around its object's position, on a layer.</summary>
    public class Collider2D : Behaviour
    {
        public Vector2 size = Vector2.one;
        public int layer;

        internal bool Overlaps(Vector2 point) =>
            Mathf.Abs(point.x - transform.position.x) <= size.x / 2f && Mathf.Abs(point.y - transform.position.y) <= size.y / 2f;
    }

    public static class Physics2D
    {
        public static Il2CppReferenceArray<Collider2D> OverlapPointAll(Vector2 point, int layerMask) =>
            new(Object.FindObjectsOfType<Collider2D>()
                .Where(c => c.enabled && (layerMask & (1 << c.layer)) != 0 && c.Overlaps(point)).ToArray());
    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
    }
}
