/*
 * Holds the overlay's shared palette as static colours, along with one white pixel sprite made on
 * first use. Readable lightens tier colours for display on panels. Dispose destroys the sprite and
 * its texture and clears the field, so the next read of White builds them again.
 */
using UnityEngine;

namespace PocketCompendium.Core.Ui;

public static class Theme
{
    public static readonly Color Panel = new(0.047f, 0.059f, 0.082f, 0.95f);
    public static readonly Color Header = new(0.063f, 0.078f, 0.110f, 1.00f);
    /// <summary>
    /// Translucent whites used as thin overlays that lighten whatever lies beneath them.
    /// </summary>
    public static readonly Color Line = new(1f, 1f, 1f, 0.10f);
    public static readonly Color RowLine = new(1f, 1f, 1f, 0.045f);
    public static readonly Color GroupBg = new(1f, 1f, 1f, 0.025f);
    public static readonly Color Hover = new(1f, 1f, 1f, 0.055f);
    public static readonly Color Track = new(1f, 1f, 1f, 0.06f);
    public static readonly Color IconBg = new(0.020f, 0.027f, 0.043f, 1.00f);

    public static readonly Color Steel = new(0.435f, 0.514f, 0.596f, 1.00f);
    /// <summary>
    /// ReadyBg is the Ready colour at 14% opacity.
    /// </summary>
    public static readonly Color Ready = new(0.906f, 0.698f, 0.290f, 1.00f);
    public static readonly Color ReadyBg = new(0.906f, 0.698f, 0.290f, 0.14f);
    public static readonly Color Cast = new(1f, 0.416f, 0.302f, 1.00f);
    /// <summary>
    /// CastBg is a darker background paired with Cast.
    /// </summary>
    public static readonly Color CastBg = new(0.353f, 0.122f, 0.094f, 1.00f);

    public static readonly Color Text = new(0.94f, 0.958f, 0.98f, 1.00f);
    public static readonly Color Muted = new(0.64f, 0.69f, 0.75f, 1.00f);
    public static readonly Color Dim = new(0.42f, 0.463f, 0.518f, 1.00f);
    public static readonly Color Control = new(0.498f, 0.545f, 0.600f, 1.00f);
    /// <summary>
    /// The Cast hue at 26% opacity.
    /// </summary>
    public static readonly Color WindowZone = new(1f, 0.416f, 0.302f, 0.26f);

    public static readonly Color Marker = Color.white;
    public static readonly Color Transparent = new(0f, 0f, 0f, 0f);
    public static readonly Color Gold = new(0.784f, 0.675f, 0.314f, 1.00f);
    public static readonly Color Golden = new(1f, 0.843f, 0f, 1.00f);
    public static readonly Color GroupTitle = new(0.839f, 0.761f, 0.498f, 1.00f);
    public static readonly Color Night = new(0.663f, 0.757f, 0.941f, 1.00f);
    public static readonly Color Due = new(0.914f, 0.812f, 0.561f, 1.00f);
    /// <summary>
    /// Five colours whose names follow the level bands, from gray up to red.
    /// </summary>
    public static readonly Color LevelGray = new(0.561f, 0.561f, 0.561f, 1f);
    public static readonly Color LevelGreen = new(0.565f, 0.784f, 0.549f, 1f);
    public static readonly Color LevelWhite = new(0.957f, 0.957f, 0.957f, 1f);
    public static readonly Color LevelYellow = new(1.000f, 0.922f, 0.016f, 1f);
    public static readonly Color LevelRed = new(1.000f, 0.392f, 0.392f, 1f);

    /// <summary>
    /// Holds the cached white sprite, or null until it is first made and after Dispose.
    /// </summary>
    private static Sprite _white;

    /// <summary>One shared opaque white pixel, created on first use.</summary>
    public static Sprite White
    {
        get
        {
            // Unity's null check also treats a destroyed sprite as missing, so it gets recreated.
            if (_white != null) return _white;
            var tex = new Texture2D(1, 1) { name = "PC_White" };
            tex.SetPixel(0, 0, Color.white);
            tex.Apply();
            // Hidden and kept across scene loads, so only Dispose releases it.
            tex.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(tex);
            _white = Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
            _white.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(_white);
            return _white;
        }
    }

    /// <summary>A tier colour raised towards white so it can be read on the panels.</summary>
    public static Color Readable(Color tier) => Color.Lerp(tier, Color.white, 0.22f);

    /// <summary>
    /// Destroys the shared white pixel and its texture; it is created again on next use.
    /// </summary>
    public static void Dispose()
    {
        if (_white == null) { return; }
        // The texture is read before the sprite is destroyed, since the sprite is the only way to
        // reach it.
        Texture2D texture = _white.texture;
        UnityEngine.Object.Destroy(_white);
        if (texture != null) { UnityEngine.Object.Destroy(texture); }
        // Destroy is deferred, so without clearing the field, White could hand back the dying
        // sprite later in the same frame.
        _white = null;
    }
}
