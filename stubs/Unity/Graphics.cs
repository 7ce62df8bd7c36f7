// Stand-in for Unity's textures and sprites: a Texture2D keeps its pixels, Sprite.Create keeps what it is made from.
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;

        public void SetPixels32(Il2CppStructArray<Color32> colors)
        {
            for (var i = 0; i < colors.Length; i++) _pixels[i] = colors[i];
        }

        /// <summary>
        /// Does nothing here; Unity's Apply uploads the set pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>A texture made no longer readable drops its CPU copy of the pixels.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) _pixels = null;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);

        /// <summary>
        /// Only the texture is kept; Unity's sprite also records rect, pivot, pixelsPerUnit, border
        /// and mesh settings.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border) =>
            new() { texture = texture };
    }
}
