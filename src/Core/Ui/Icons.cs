using UnityEngine;

namespace PocketCompendium.Core.Ui;

/// <summary>
/// The overlay's icons, each a blank placeholder sprite named after its icon until the art is drawn.
/// They are made like the shapes and released with them.
/// </summary>
public static class Icons
{
    /// <summary>
    /// Width and height in pixels of every placeholder sprite.
    /// </summary>
    private const int Size = 32;

    public static Sprite Arrow => Get(nameof(Arrow));
    public static Sprite BookOpen => Get(nameof(BookOpen));
    public static Sprite Check => Get(nameof(Check));
    public static Sprite Clover => Get(nameof(Clover));
    public static Sprite Code => Get(nameof(Code));
    public static Sprite Coffee => Get(nameof(Coffee));
    public static Sprite Dices => Get(nameof(Dices));
    public static Sprite ExternalLink => Get(nameof(ExternalLink));
    public static Sprite Eye => Get(nameof(Eye));
    public static Sprite EyeOff => Get(nameof(EyeOff));
    public static Sprite Globe => Get(nameof(Globe));
    public static Sprite Hourglass => Get(nameof(Hourglass));
    public static Sprite Info => Get(nameof(Info));
    public static Sprite LayoutGrid => Get(nameof(LayoutGrid));
    public static Sprite LayoutList => Get(nameof(LayoutList));
    public static Sprite LocateFixed => Get(nameof(LocateFixed));
    public static Sprite Lock => Get(nameof(Lock));
    public static Sprite LockOpen => Get(nameof(LockOpen));
    public static Sprite MapPin => Get(nameof(MapPin));
    public static Sprite MessageCircle => Get(nameof(MessageCircle));
    public static Sprite Moon => Get(nameof(Moon));
    public static Sprite Move => Get(nameof(Move));
    public static Sprite Pin => Get(nameof(Pin));
    public static Sprite Shield => Get(nameof(Shield));
    public static Sprite Skull => Get(nameof(Skull));
    public static Sprite Sliders => Get(nameof(Sliders));
    public static Sprite Sun => Get(nameof(Sun));
    public static Sprite Swords => Get(nameof(Swords));
    public static Sprite Users => Get(nameof(Users));
    public static Sprite X => Get(nameof(X));

    /// <summary>
    /// Each sprite is keyed by "PC_Icon" plus the property name, so renaming a property changes its
    /// key. The shape function returns 0 everywhere, which is what leaves each sprite blank. Every
    /// property access goes through Shapes.Get, and this class keeps no sprite of its own.
    /// </summary>
    private static Sprite Get(string name) =>
        Shapes.Get("PC_Icon" + name, () => Shapes.Make("PC_Icon" + name, Size, Size, (_, _) => 0f, Vector4.zero));
}
