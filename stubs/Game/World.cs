// Stand-in for the game's world data (Il2Cpp): the game manager, zones, altars and summons, items and skills,
// and the localization the mod asks for names, which here returns the plain names the objects hold.
using Il2CppSystem.Collections.Generic;
using UnityEngine;

namespace Il2Cpp
{
    public class GameManager : MonoBehaviour
    {
        public static GameManager singleton { get; set; }
        public static Dictionary<string, double> BossesRespawnDictionary { get; } = new();
        public static string languageSelected { get; set; } = "English";
        public static bool isUsingGamepad { get; set; }
        public static bool isLocalPlayerActive { get; set; } = true;
        public static bool isPointerOverUI { get; set; }
        public static bool IsGamepadSkillbarAssignmentActive { get; set; }
        // The panel that has the gamepad's focus.
        public static GameObject gamepadMenu { get; set; }
        public static bool IsGamepadMenuFocused(GameObject panel) => gamepadMenu == panel;
        // The layers of what the player clicks on in the world: clickable objects, everything, monsters.
        public static ContactFilter2D clickableFilter { get; set; } = new() { layerMask = new LayerMask { value = 1 << 8 } };
        public static ContactFilter2D noFilter { get; set; } = new() { layerMask = new LayerMask { value = 1 << 0 } };
        public static ContactFilter2D monsterFilter { get; set; } = new() { layerMask = new LayerMask { value = 1 << 9 } };
        public List<Monster> elitesBosses = new();
    }

    public class Zone
    {
        public string name;
        public bool isDungeon;
        // The dungeon's Fatecharm, if it has one.
        public ScriptableItem fatecharm;
    }

    public class ZoneInfo : MonoBehaviour
    {
        public static ZoneInfo singleton { get; set; }
        public static Dictionary<int, Zone> zones { get; set; }
        public List<GameObject> fullZones = new();
    }

    public class WaveMonster { public Monster monster; }

    public class WaveMonsterSpawnEvent { public List<WaveMonster> waveMonsters = new(); }

    public class AltarEvent { public List<WaveMonsterSpawnEvent> listWavesMonsters = new(); }

    public class EventAltar : MonoBehaviour
    {
        public AltarEvent defaultEvent;
        public ScriptableItem requiredActivationItem;
    }

    public class AvatarEventAltar : MonoBehaviour
    {
        public AltarEvent avatarEvent;
        public ScriptableItem requiredActivationItem;
    }

    public class SummonMonster : MonoBehaviour
    {
        public Monster summonEntity;
        public List<Monster> placeHolders = new();
    }

    public class ScriptableItem : ScriptableObject
    {
        public string nameItem;
        public Sprite image;
        public string LocalizedName() => name;
        public string ToolTip() => name;
        public static string LocalizedDurabilityPercent(int percent) => percent + "%";
        public static string LocalizedTerm(string key, string fallback) => fallback;
        public static string LocalizedZoneName(int zoneId, string fallback) => fallback;
    }

    public static class EntityNameLocalization
    {
        public static string LocaleCode { get; set; } = "en";
        public static string Get(string canonical) => canonical;
        public static string LocalizeReferences(string text) => text;
        public static void ApplyFont(Il2CppTMPro.TMP_Text label) { }
    }

    public class UITutorial : MonoBehaviour
    {
        public static UITutorial singleton { get; set; }
        public Il2CppTMPro.TMP_FontAsset jaFont;
        public Il2CppTMPro.TMP_FontAsset zhFont;
        public static string Localize(string key, string fallback) => fallback;
    }

}
