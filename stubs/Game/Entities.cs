// Stand-in for the game (Il2Cpp): its entities as plain classes with the fields the mod reads, which the
// host fills in, and the network handlers the mod patches, which the game calls when a message arrives.
using System.Runtime.CompilerServices;
using Il2CppMirror;
using Il2CppSystem.Collections.Generic;

namespace Il2Cpp
{
    public class Level { public int current = 1; }

    public class Health { public int current; public int max; }

    public class Combat
    {
        public int damage;
        public int magicDamage;
        public int defense;
        public int magicResist;
    }

    /// <summary>A monster's skill: its level, and when its cast and its cooldown end on the server clock.</summary>
    public struct Skill
    {
        public int level;
        public double castTimeEnd;
        public double cooldownEnd;
    }

    public class Skills
    {
        public ScriptableSkill[] skillTemplates = System.Array.Empty<ScriptableSkill>();
        public List<Skill> skills = new();
    }

    /// <summary>An item a monster may drop, with its chance, and the higher chance while the dungeon's Fatecharm is carried (0: none).</summary>
    public class ItemDropChance
    {
        public ScriptableItem item;
        public float probability;
        public float probabilityFatecharm;
    }

    public class ItemSlot
    {
        public ScriptableItem item;
        public int amount = 1;
    }

    public class Entity : NetworkBehaviour
    {
        public Level level = new();
        public Health health = new();
        public string state = "IDLE";
        public int idZone;
        public double lastCombatTime;
        // Stunned until then, on the server clock; a stunned entity casts nothing.
        public double stunTimeEnd;
        public Entity target;
        public List<Entity> aggroList = new();
    }

    public class Monster : Entity
    {
        public bool isBoss;
        public bool isElite;
        public bool isFabled;
        public bool respawn = true;
        public bool isForgotttenAltarEvent;
        public bool isSummonable;
        public bool respawnSummonableReady;
        public bool hidden;
        public Monster monsterPH;
        public float probSpawnPH;
        public float respawnTime;
        public float deathTime;
        public float probabilityRespawn = 1f;
        public int startSpawnTime;
        public int endSpawnTime;
        public double respawnTimeEnd;
        public object basicInfo;
        public UnityEngine.Vector2 startPosition;

        public string nameEntity;
        public UnityEngine.Sprite portraitIcon;
        public string lore = "";
        public Combat combat = new();
        public Skills skills = new();
        public List<ItemDropChance> dropChances = new();

        public bool IsHidden() => hidden;
        public string LocalizedName() => name;
    }

    public class Player : Entity
    {
        public static Player localPlayer { get; set; }
        // Every player in the world, the local one included, by name.
        public static Dictionary<string, Player> onlinePlayers { get; } = new();
        public PlayerChat chat;
        public Dictionary<string, int> bossesKilled = new();
        public Pet NetworkactivePet;
        public List<ItemSlot> inventory = new();
        public List<ItemSlot> backpack = new();
        // The items this player has found, by name; the bestiary shows the others as silhouettes.
        public List<string> discoveredItems = new();

        /// <summary>The game's handler of an important message from the server (text, colour, sound).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InvokeUserCode_TargetRpcImportantMessage__String__Color__Boolean(NetworkBehaviour obj,
            NetworkReader reader, NetworkConnectionToClient senderConnection)
        {
            ((Player)obj).importantMessages.Add(reader.ReadString());
        }

        /// <summary>The important messages shown to this player.</summary>
        public System.Collections.Generic.List<string> importantMessages = new();

        /// <summary>An important message reaches this player: the game's handler reads it off the wire.</summary>
        public void TargetRpcImportantMessage(string message)
        {
            var writer = new NetworkWriter();
            writer.WriteString(message);
            InvokeUserCode_TargetRpcImportantMessage__String__Color__Boolean(this, new NetworkReader(writer.ToArray()), null);
        }
    }

    public class Pet : Entity { }

    public class PlayerChat : NetworkBehaviour
    {
        /// <summary>The game's handler of an info message from the server.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InvokeUserCode_TargetShowInfoMessage__String(NetworkBehaviour obj, NetworkReader reader,
            NetworkConnectionToClient senderConnection)
        {
            ((PlayerChat)obj).infoMessages.Add(reader.ReadString());
        }

        /// <summary>The info messages shown in the chat.</summary>
        public System.Collections.Generic.List<string> infoMessages = new();

        /// <summary>An info message reaches the player's chat: the game's handler reads it off the wire.</summary>
        public void TargetShowInfoMessage(string message)
        {
            var writer = new NetworkWriter();
            writer.WriteString(message);
            InvokeUserCode_TargetShowInfoMessage__String(this, new NetworkReader(writer.ToArray()), null);
        }
    }

    public class NetworkManagerMMO : NetworkManager
    {
        /// <summary>The server's clock less this machine's, once the server has told it.</summary>
        public double offsetNetworkTime;
    }
}
