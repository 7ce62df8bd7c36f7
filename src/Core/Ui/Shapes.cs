/*
 * Generates the overlay's sprites from code. Each public property hands a name and a factory to
 * Get, which returns the cached sprite or builds one through Make from a per-pixel coverage
 * function. Coverage becomes the alpha of white pixels, so the colour comes from whatever tints
 * the sprite. Shape functions return a signed distance, negative inside, which Fill and Outline
 * turn into antialiased coverage. Made sprites and textures are recorded so that Dispose can
 * destroy them all and empty the cache; the next access then builds them again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PocketCompendium.Core.Ui;

/// <summary>
/// Every shape the overlay draws is a sprite generated here from signed distance fields. Sprites are
/// cached by name and released together by <see cref="Dispose"/>.
/// </summary>
public static class Shapes
{
    /// <summary>
    /// The 8-pixel slicing border is larger than the 7-pixel corner radius, so each corner curve
    /// lies wholly inside the fixed border region.
    /// </summary>
    private const int RoundedSize = 32;
    private const float RoundedRadius = 7f;
    private const int RoundSize = 128;

    private static readonly List<UnityEngine.Object> Created = new();
    private static readonly Dictionary<string, Sprite> Sprites = new();

    /// <summary>
    /// A white rounded square, sliced by its border so the corner radius stays the same at any size.
    /// </summary>
    public static Sprite Rounded => Get("PC_Rounded", () => Make("PC_Rounded", RoundedSize, RoundedSize,
        (x, y) => Fill(RoundedDistance(x, y)), RoundedBorder));

    /// <summary>
    /// Outline keeps a band about 1.25 pixels wide just inside the rounded edge.
    /// </summary>
    public static Sprite RoundedOutline => Get("PC_RoundedOutline", () => Make("PC_RoundedOutline", RoundedSize, RoundedSize,
        (x, y) => Outline(RoundedDistance(x, y), 1.25f), RoundedBorder));

    /// <summary>A full white disc.</summary>
    public static Sprite Disc => Get("PC_Disc", () => Make("PC_Disc", RoundSize, RoundSize,
        (x, y) => Fill(DiscDistance(x, y)), Vector4.zero));

    /// <summary>
    /// The band is 7.68 pixels on a 128-pixel texture, which is 6% of its width.
    /// </summary>
    public static Sprite Ring => Get("PC_Ring", () => Make("PC_Ring", RoundSize, RoundSize,
        (x, y) => Outline(DiscDistance(x, y), 7.68f), Vector4.zero));

    /// <summary>A horizontal ramp from opaque on the left to faint on the right.</summary>
    public static Sprite Fade => Get("PC_Fade", () => Make("PC_Fade", 256, 1,
        (x, _) => Mathf.Lerp(1f, 0.12f, x / 255f), Vector4.zero));

    /// <summary>A triangle pointing upward.</summary>
    public static Sprite Triangle => Get("PC_Triangle", () => Make("PC_Triangle", 64, 64, TriangleCoverage, Vector4.zero));

    /// <summary>
    /// Opaque out to a third of the radius, then fading quadratically to zero at the edge. For
    /// example, at two thirds of the radius t is 0.5 and the alpha is 0.25.
    /// </summary>
    public static Sprite Glow => Get("PC_Glow", () => Make("PC_Glow", RoundSize, RoundSize, GlowCoverage, Vector4.zero));

    /// <summary>
    /// A vertical ramp, opaque over the lower rows and fading out smoothly towards the top.
    /// </summary>
    public static Sprite Shade => Get("PC_Shade", () => Make("PC_Shade", 1, 64,
        (_, y) => y < 29 ? 1f : Mathf.SmoothStep(1f, 0f, (y - 29) / 34f), Vector4.zero));

    private static float RoundedDistance(int x, int y)
    {
        const float half = RoundedSize / 2f;
        // Shrinks the half-extent by the radius, so the distance to that inner box minus the
        // radius rounds the corners. The corner pixel (0,0) gives 6.5 on each axis, for a distance
        // of about 2.19, which is outside. The centre pixel gives about -15.5.
        float fromEdgeX = Math.Abs(x + 0.5f - half) - half + RoundedRadius;
        float fromEdgeY = Math.Abs(y + 0.5f - half) - half + RoundedRadius;
        return Mathf.Sqrt(Mathf.Max(fromEdgeX, 0f) * Mathf.Max(fromEdgeX, 0f) + Mathf.Max(fromEdgeY, 0f) * Mathf.Max(fromEdgeY, 0f))
            + Mathf.Min(Mathf.Max(fromEdgeX, fromEdgeY), 0f)
            - RoundedRadius;
    }

    /// <summary>
    /// Measures from pixel centres to a circle that touches the texture edges.
    /// </summary>
    private static float DiscDistance(int x, int y)
    {
        float half = RoundSize / 2f;
        float dx = x + 0.5f - half;
        float dy = y + 0.5f - half;
        return Mathf.Sqrt(dx * dx + dy * dy) - half;
    }

    /// <summary>
    /// A distance of zero gives half coverage, so the edge blends over about one pixel.
    /// </summary>
    private static float Fill(float distance) => Mathf.Clamp01(0.5f - distance);

    /// <summary>
    /// The first factor cuts off outside the edge; the second cuts off deeper than width pixels
    /// inside it.
    /// </summary>
    private static float Outline(float distance, float width) =>
        Mathf.Clamp01(0.5f - distance) * Mathf.Clamp01(distance + width + 0.5f);

    private static float GlowCoverage(int x, int y)
    {
        float d = (DiscDistance(x, y) + RoundSize / 2f) / (RoundSize / 2f);
        float t = Mathf.Clamp01((1f - d) / (2f / 3f));
        return t * t;
    }

    /// <summary>
    /// Takes 2 by 2 samples per pixel. The half-width shrinks linearly from 32 at row 0 to 0 at row
    /// 64, and because texture row 0 is the bottom, the apex points up.
    /// </summary>
    private static float TriangleCoverage(int x, int y)
    {
        const int size = 64;
        int covered = 0;
        for (int sy = 0; sy < 2; sy++)
        {
            for (int sx = 0; sx < 2; sx++)
            {
                float fromLeft = x + 0.25f + sx * 0.5f;
                float up = y + 0.25f + sy * 0.5f;
                float halfWidth = (size / 2f) * (1f - up / size);
                if (Math.Abs(fromLeft - size / 2f) <= halfWidth) covered++;
            }
        }
        return covered / 4f;
    }

    internal static Sprite Get(string name, Func<Sprite> make)
    {
        // Unity's null check is true for a destroyed sprite, so a sprite destroyed elsewhere is
        // rebuilt and its cache entry replaced.
        if (Sprites.TryGetValue(name, out Sprite existing) && existing != null) return existing;
        Sprite sprite = make();
        Sprites[name] = sprite;
        return sprite;
    }

    internal static Sprite Make(string name, int width, int height, Func<int, int, float> coverage, Vector4 border)
    {
        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false) { name = name };
        var pixels = new Color32[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Rows are stored bottom-up in row-major order, with coverage rounded to an alpha
                // byte.
                pixels[y * width + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(coverage(x, y) * 255f));
            }
        }
        texture.SetPixels32(pixels);
        // Uploads the pixels and frees the CPU copy, so the texture cannot be read back
        // afterwards.
        texture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
        texture.filterMode = FilterMode.Bilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        // Hidden, unsaved and kept across scene loads, so only Dispose removes these objects.
        texture.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(texture);
        // FullRect mesh with a centred pivot at 100 pixels per unit; the border lets sliced images
        // keep the corners unscaled.
        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f), PixelsPerUnit, 0, SpriteMeshType.FullRect, border);
        sprite.name = name;
        sprite.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(sprite);
        Created.Add(sprite);
        Created.Add(texture);
        return sprite;
    }
    private const float PixelsPerUnit = 100f;

    private static Vector4 RoundedBorder => new(8f, 8f, 8f, 8f);


    /// <summary>
    /// Destroy is deferred to the end of the frame. Clearing both collections makes the next
    /// property access create fresh objects.
    /// </summary>
    public static void Dispose()
    {
        foreach (UnityEngine.Object created in Created)
        {
            if (created != null) UnityEngine.Object.Destroy(created);
        }
        Created.Clear();
        Sprites.Clear();
    }
}
