using Il2Cpp;
using Il2CppMirror;
using UnityEngine;

namespace PocketCompendium.Core.Game;

// The few facts of the game that the mod reads in more than one place.
public static class GameAccess
{
    private static readonly Color BossColor = new(1f, 0.42f, 0.24f, 1f);
    private static readonly Color EliteColor = new(0.64f, 0.48f, 1f, 1f);
    private static readonly Color FabledColor = new(0.27f, 0.84f, 0.93f, 1f);

    // The world is its own scene; the menus are others.
    public static bool InWorld => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "World";

    public static Player LocalPlayer => Player.localPlayer;

    public static NetworkManagerMMO NetworkManagerMmo => NetworkManager.singleton as NetworkManagerMMO;

    /// <summary>
    /// The server's clock, which respawn and cooldown ends are on. A client adds the offset the server
    /// sent it to its own clock.
    /// </summary>
    public static double ServerTime(NetworkManagerMMO network) =>
        NetworkServer.active ? NetworkTime.localTime : NetworkTime.localTime + network.offsetNetworkTime;

    /// <summary>The tier from the monster's own flags; null for a common monster.</summary>
    public static Tier? TierOf(Monster monster) =>
        monster.isFabled ? Tier.Fabled : monster.isBoss ? Tier.Boss : monster.isElite ? Tier.Elite : null;

    /// <summary>The monster's portrait from the game's data; null when it has none.</summary>
    public static Sprite Portrait(Monster monster) => monster != null ? monster.portraitIcon : null;

    public static Color TierColor(Tier tier) => tier switch
    {
        Tier.Boss => BossColor,
        Tier.Elite => EliteColor,
        _ => FabledColor,
    };
}
