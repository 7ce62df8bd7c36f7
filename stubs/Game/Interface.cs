// Stand-in for the game's interface (Il2Cpp): the journal with its bestiary page and loot slots, the quest
// panel, the tooltip, and the helpers they use. Each refreshes in its Update the way the game's do, from
// the plain data the host put in.
using System.Linq;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Il2Cpp
{
    /// <summary>Shows its text while the pointer is over its object; one tooltip is on screen at a time.</summary>
    public class UIShowToolTip : MonoBehaviour
    {
        private static UIShowToolTip _owner;
        private static bool _hovered;
        public string text = "";

        /// <summary>The tooltip on screen now, or null.</summary>
        public static string shown => _owner != null && _owner.isActiveAndEnabled ? _owner.text : null;

        public void ShowToolTip()
        {
            _owner = this;
            _hovered = false;
        }

        // Shown while the pointer is over it; one shown by a call stays until another is.
        private void Update()
        {
            var top = EventSystem.current?.TopAt(UnityEngine.InputSystem.Mouse.current.position.ReadValue());
            if (top != null && top.transform.IsChildOf(transform))
            {
                _owner = this;
                _hovered = true;
            }
            else if (_owner == this && _hovered) _owner = null;
        }
    }

    public class UIBestiaryLoot : MonoBehaviour
    {
        public Image image;
        public UIShowToolTip tooltip;
    }

    public class UIJournalSlot : MonoBehaviour
    {
        public Image frameSelected;
        public Button button;
        public bool IsCurrentEntry => UIJournal.singleton.selected == transform.GetSiblingIndex();
    }

    /// <summary>The target frame: shown while the player has a target, with the target's level in a caption box.</summary>
    public class UITarget : MonoBehaviour
    {
        public static UITarget singleton { get; set; }
        public GameObject panel;
        public TextMeshProUGUI Level;

        private void Update()
        {
            var target = Player.localPlayer != null ? Player.localPlayer.target : null;
            panel.SetActive(target != null);
            if (target != null) Level.text = target.level.current.ToString();
        }
    }

    /// <summary>The local map: a panel with the map image, and the camera the world is seen through.</summary>
    public class UIMap : MonoBehaviour
    {
        public static UIMap singleton { get; set; }
        public GameObject panel;
        public RawImage localMap;
        public Camera MainCamera;
    }

    /// <summary>The quest tracker, whose camera draws the map around the player.</summary>
    public class UIQuestTracking : MonoBehaviour
    {
        public static UIQuestTracking singleton { get; set; }
        public Camera mapCamera;
    }

    public class UIQuests : MonoBehaviour
    {
        public static UIQuests singleton { get; set; }
        public GameObject panel;
    }

    /// <summary>The journal: a list of the elites and bosses, and the bestiary page of the one chosen.</summary>
    public class UIJournal : MonoBehaviour
    {
        public static UIJournal singleton { get; set; }
        public GameObject panel;
        public RectTransform rectTransformJournal;
        public Transform content;
        public UIJournalSlot slotPrefab;
        public string currentTab = "Quests";
        public int selected = -1;

        public void OpenBestiary()
        {
            panel.SetActive(true);
            currentTab = "Bestiary";
        }

        /// <summary>Links the list's slots in a grid for the gamepad, and keeps the focus on the list.</summary>
        public void RefreshGamepadNavigation()
        {
            var columns = content.GetComponent<GridLayoutGroup>()?.constraintCount ?? 1;
            var slots = Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).GetComponent<UIJournalSlot>()).ToList();
            for (var i = 0; i < slots.Count; i++)
                slots[i].button.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = i % columns > 0 ? slots[i - 1].button : null,
                    selectOnRight = i % columns < columns - 1 && i + 1 < slots.Count ? slots[i + 1].button : null,
                    selectOnUp = i >= columns ? slots[i - columns].button : null,
                    selectOnDown = i + columns < slots.Count ? slots[i + columns].button : null,
                };
            var focus = EventSystem.current?.currentSelectedGameObject;
            if (slots.Count > 0 && (focus == null || !focus.transform.IsChildOf(content)))
                EventSystem.current.SetSelectedGameObject(slots[System.Math.Max(0, selected)].button.gameObject);
        }

        // The list holds a slot for each of the elites and bosses while the journal is open.
        private void Update()
        {
            if (!panel.activeSelf) return;
            UIUtils.BalancePrefabs(slotPrefab.gameObject, GameManager.singleton.elitesBosses.Count, content);
            if (GameManager.isUsingGamepad) RefreshGamepadNavigation();
        }
    }

    /// <summary>The bestiary page of the journal's monster: what the player has discovered of it, and its drops.</summary>
    public class UIBestiaryDetail : MonoBehaviour
    {
        public static UIBestiaryDetail singleton { get; set; }
        public Monster monster;
        public TextMeshProUGUI nameBoss, levelBoss, zoneBoss, healthBoss, damageBoss, loreBoss;
        public UIBestiaryLoot loot0, loot1, loot2, loot3, loot4, loot5, loot6, loot7, loot8, loot9, loot10, loot11;

        private UIBestiaryLoot[] Loot => new[] { loot0, loot1, loot2, loot3, loot4, loot5, loot6, loot7, loot8, loot9, loot10, loot11 };

        /// <summary>The game's page: a monster not yet killed reads ???, and drops not yet found are black silhouettes.</summary>
        private void Update()
        {
            var journal = UIJournal.singleton;
            if (monster == null || !journal.panel.activeSelf || journal.currentTab != "Bestiary") return;
            var player = Player.localPlayer;
            var known = player.bossesKilled.ContainsKey(monster.nameEntity);
            nameBoss.text = known ? monster.LocalizedName() : "???";
            levelBoss.text = known ? "Level " + monster.level.current : "???";
            zoneBoss.text = known && ZoneInfo.zones.TryGetValue(monster.idZone, out var zone) ? zone.name : "???";
            healthBoss.text = known ? monster.health.max.ToString() : "???";
            damageBoss.text = known ? monster.combat.damage.ToString() : "???";
            loreBoss.text = known ? monster.lore : "???";
            var loot = Loot;
            for (var i = 0; i < loot.Length; i++)
            {
                var drop = known && i < monster.dropChances.Count ? monster.dropChances[i] : null;
                loot[i].gameObject.SetActive(drop != null);
                if (drop == null) continue;
                var found = player.discoveredItems.Contains(drop.item.name);
                loot[i].image.sprite = drop.item.image;
                loot[i].image.color = found ? Color.white : Color.black;
                loot[i].tooltip.text = drop.item.ToolTip();
                loot[i].tooltip.enabled = found;
            }
        }
    }

    public static class UIUtils
    {
        /// <summary>Whether a game text field has the keyboard; the host sets it.</summary>
        public static bool inputActive { get; set; }
        public static bool AnyInputActive() => inputActive;

        /// <summary>Makes the parent hold exactly amount copies of the prefab.</summary>
        public static void BalancePrefabs(GameObject prefab, int amount, Transform parent)
        {
            for (var i = parent.childCount; i < amount; i++) Object.Instantiate(prefab, parent);
            for (var i = parent.childCount - 1; i >= amount; i--) Object.Destroy(parent.GetChild(i).gameObject);
        }
    }

    public static class Utils
    {
        public static string PrettySeconds(float seconds) =>
            seconds >= 60f ? $"{(int)seconds / 60}m {(int)seconds % 60}s" : $"{seconds:0.#}s";
    }
}
