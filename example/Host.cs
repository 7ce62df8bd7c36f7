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
    /// <summary>
    /// A new game process in the world, hosting it, with the mod loaded and a first frame run. Without
    /// the mod, the world alone.
    /// </summary>
    public static void Start(bool mod = true)
    {
        Loader.Boot();
        Loader.LoadScene(1, "World");
        new GameObject("EventSystem").AddComponent<EventSystem>();
        new GameObject("NetworkManager").AddComponent<NetworkManagerMMO>();
        NetworkServer.active = true;
        NetworkClient.active = true;
        Player.localPlayer = new GameObject("Player").AddComponent<Player>();
        Player.localPlayer.gameObject.AddComponent<PlayerChat>();
        GameManager.singleton = new GameObject("GameManager").AddComponent<GameManager>();
        ZoneInfo.singleton = new GameObject("ZoneInfo").AddComponent<ZoneInfo>();
        ZoneInfo.zones = new();
        GameManager.BossesRespawnDictionary.Clear();
        if (!mod) return;
        Loader.Load(typeof(PocketCompendium.PocketCompendiumMod).Assembly);
        Frames(1);
    }

    /// <summary>Joined to a server someone else hosts, at that address.</summary>
    public static void Join(string address)
    {
        NetworkServer.active = false;
        NetworkManager.singleton.networkAddress = address;
    }

    /// <summary>A zone: its root object, listed under the next zone id with its name.</summary>
    public static GameObject Zone(string name, bool dungeon = false)
    {
        var root = new GameObject(name);
        ZoneInfo.zones[ZoneInfo.singleton.fullZones.Count] = new Zone { name = name, isDungeon = dungeon };
        ZoneInfo.singleton.fullZones.Add(root);
        return root;
    }

    /// <summary>
    /// A boss placed in a zone, alive, respawning 600 s after its corpse's 60 s, and listed among the
    /// game's elites and bosses.
    /// </summary>
    public static Monster Boss(string name, GameObject zone, Vector2 at)
    {
        var go = new GameObject(name);
        go.transform.SetParent(zone.transform);
        go.transform.position = at;
        var monster = go.AddComponent<Monster>();
        monster.isBoss = true;
        monster.netId = (uint)monster.GetInstanceID();
        monster.basicInfo = new object();
        monster.health.current = 100;
        monster.level.current = 20;
        monster.respawnTime = 600f;
        monster.deathTime = 60f;
        monster.startPosition = at;
        GameManager.singleton.elitesBosses.Add(monster);
        return monster;
    }

    /// <summary>The game's server kills it: dead, at 0 health, back at the end of its corpse and respawn time.</summary>
    public static void Kill(Monster monster, double now)
    {
        monster.state = "DEAD";
        monster.health.current = 0;
        monster.aggroList.Clear();
        monster.respawnTimeEnd = now + monster.deathTime + monster.respawnTime;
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
