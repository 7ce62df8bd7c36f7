using Il2Cpp;
using Il2CppMirror;
using Il2CppTMPro;
using MelonLoader;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Example;

/// <summary>The game's and the player's part: the world the mod starts in, frames, and hands on the devices.</summary>
public static class Host
{
    /// <summary>A new game process in the world, with the mod loaded and a first frame run.</summary>
    public static void Start()
    {
        Loader.Boot();
        Loader.LoadScene(1, "World");
        new GameObject("EventSystem").AddComponent<EventSystem>();
        new GameObject("NetworkManager").AddComponent<NetworkManagerMMO>();
        NetworkServer.active = true;
        Player.localPlayer = new GameObject("Player").AddComponent<Player>();
        GameManager.singleton = new GameObject("GameManager").AddComponent<GameManager>();
        ZoneInfo.singleton = new GameObject("ZoneInfo").AddComponent<ZoneInfo>();
        Loader.Load(typeof(PocketCompendium.PocketCompendiumMod).Assembly);
        Frames(1);
    }

    public static void Frames(int count)
    {
        for (var i = 0; i < count; i++) Loader.Frame();
    }

    public static void Press(Key key)
    {
        Keyboard.current[key].Press();
        Frames(1);
        Keyboard.current[key].Release();
        Frames(1);
    }

    public static void ClickAt(Vector2 point)
    {
        Mouse.current.position.Set(point);
        Frames(1);
        Mouse.current.leftButton.Press();
        Frames(1);
        Mouse.current.leftButton.Release();
        Frames(1);
    }

    /// <summary>Clicks a shown text's middle, or a point that far right of where it starts (where a row's control sits).</summary>
    public static void Click(string text, float right = 0f)
    {
        var (low, high) = Corners(Text(text));
        ClickAt(right > 0f ? new Vector2(low.x + right, (low.y + high.y) / 2f) : (low + high) / 2f);
    }

    /// <summary>Bottom-left and top-right, in screen pixels.</summary>
    public static (Vector2 Low, Vector2 High) Corners(TMP_Text text)
    {
        var corners = new Vector3[4];
        text.rectTransform.GetWorldCorners(corners);
        return (corners[0], corners[2]);
    }

    public static IEnumerable<TMP_Text> Texts() =>
        UnityEngine.Object.FindObjectsOfType<TMP_Text>().Where(t => t.enabled && t.VisibleText.Length > 0);

    /// <summary>The shown text, the leftmost where it shows twice (a page's name in the nav and as its title).</summary>
    public static TMP_Text Text(string text) => Texts().Where(t => t.VisibleText == text).OrderBy(t => Corners(t).Low.x).First();
}
