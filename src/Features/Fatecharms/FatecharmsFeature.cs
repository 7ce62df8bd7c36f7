/*
 * Puts a small charm slot on the target frame while the player targets a living dungeon boss whose
 * kill would use that zone's Fatecharm from the main inventory. Each frame Update picks the charm
 * through WarnedCharm and builds the slot once through EnsureSocket. It refreshes icon, tint and
 * tooltip only when the target, charm or locale changes. The slot is hidden when no charm applies
 * or the frame's panel is inactive, and Disable hides it without destroying it.
 */
using PocketCompendium.Core.Features;
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Text;
using PocketCompendium.Core.Ui;
using PocketCompendium.Features.BestiaryPages.Game;
using UnityEngine;
using UnityEngine.UI;
using Monster = Il2Cpp.Monster;
using Player = Il2Cpp.Player;
using ScriptableItem = Il2Cpp.ScriptableItem;
using UITarget = Il2Cpp.UITarget;
using ZoneInfo = Il2Cpp.ZoneInfo;

namespace PocketCompendium.Features.Fatecharms
{
    /// <summary>
    /// Warns, on the boss's own frame, when killing it will spend a Fatecharm that is sitting in the main inventory.
    /// </summary>
    public sealed class FatecharmsFeature : Feature
    {
        private const string SocketName = "PC_Fatecharm";
        private static readonly Color NoGain = new(1f, 0.45f, 0.35f, 1f);

        private GameObject _socket;
        private Image _socketImage;
        private Image _icon;
        private Il2Cpp.UIShowToolTip _tooltip;
        /// <summary>
        /// Key of the target, charm and locale the slot was last filled for; null makes the next
        /// shown frame refill it.
        /// </summary>
        private string _shownFor;

        public FatecharmsFeature() : base("Fatecharms", "Fatecharms",
            "Shows the dungeon's Fatecharm beside a boss's level while killing the boss would use the one in your main inventory. Hover over it to see what you gain.") { }

        public override Sprite Icon => Icons.Clover;

        protected internal override void Enable() => _shownFor = null;

        protected internal override void Disable()
        {
            if (_socket != null) _socket.SetActive(false);
            _shownFor = null;
        }

        protected internal override void Update()
        {
            var frame = UITarget.singleton;
            var player = Player.localPlayer;
            if (frame == null || frame.panel == null || player == null) return;

            // Only a Monster target can warn; any other kind of target casts to null and clears
            // the slot below.
            var target = player.target != null ? player.target.TryCast<Monster>() : null;
            var charm = WarnedCharm(player, target);

            if (charm == null || !frame.panel.activeInHierarchy)
            {
                if (_socket != null && _socket.activeSelf) _socket.SetActive(false);
                _shownFor = null;
                return;
            }

            // Example: target netId 57 under locale en gives "57|" + the charm's nameItem + "|en";
            // a locale change alters the key, so the tooltip is rebuilt in the new language.
            string shownKey = target.netId + "|" + charm.nameItem + "|" + Il2Cpp.EntityNameLocalization.LocaleCode;
            if (shownKey == _shownFor && _socket != null && _socket.activeSelf) return;

            EnsureSocket(frame);

            // Tint and wording depend on whether this boss's drops gain anything from the charm:
            // white when they do, the NoGain tint otherwise.
            bool raises = Fatecharm.RaisesAny(target);
            _icon.sprite = charm.image;
            _icon.enabled = true;

            _socketImage.color = raises ? Color.white : NoGain;
            _tooltip.text = Wrapping.KeepLastWordsTogether(HoverText(target, charm, raises));
            _socket.SetActive(true);
            _shownFor = shownKey;
        }

        /// <summary>The charm this kill would spend, when that charm sits in the main inventory; null otherwise.</summary>
        private static ScriptableItem WarnedCharm(Player player, Monster monster)
        {
            if (monster == null || !monster.isBoss) return null;
            if (monster.health.current <= 0) return null; // already dead

            int zone = monster.idZone;
            // Zone ids of zero or below never warn, and the zone table is not touched for them.
            if (zone <= 0) return null;

            // Presence is checked before indexing, so a zone missing from the table returns null
            // instead of throwing; only dungeon zones warn.
            if (ZoneInfo.zones is null || !ZoneInfo.zones.ContainsKey(zone) || !ZoneInfo.zones[zone].isDungeon) return null;

            var charm = Fatecharm.ForZone(zone);
            if (!Fatecharm.Carries(player, charm)) return null;

            return charm;
        }

        private static string HoverText(Monster monster, ScriptableItem charm, bool raises)
        {
            string name = charm.LocalizedName();
            string detail = raises
                ? $"Killing {GameText.MonsterName(monster)} uses the {name} in your main inventory, and the corpse holds one more piece of equipment."
                : $"Killing this boss uses the {name} in your main inventory, but it raises none of the drops.";
            // Three lines: the bold charm name, the detail chosen above, then advice that is the
            // same whether or not the charm raises drops.
            return $"<b>{name}</b>\n{detail}\nMove it to your backpack to keep it.";
        }

        /// <summary>The slot caption sits in a rounded box above the level. A plain clone of it keeps that shape, so the charm
        /// reads as one with the target frame, and appears, disappears and re-anchors with it.</summary>
        private void EnsureSocket(UITarget frame)
        {
            if (_socket != null) return;

            // The level text's parent is taken as the caption box, and its anchors, pivot and size
            // are copied so the slot matches it.
            var caption = frame.Level.transform.parent;
            var captionRect = caption.GetComponent<RectTransform>();
            var captionImage = caption.GetComponent<Image>();

            _socket = HudFactory.Rect(SocketName, frame.panel.transform);
            var rect = _socket.GetComponent<RectTransform>();
            rect.anchorMin = captionRect.anchorMin;
            rect.anchorMax = captionRect.anchorMax;
            rect.pivot = captionRect.pivot;
            rect.sizeDelta = captionRect.sizeDelta;
            rect.anchoredPosition = captionRect.anchoredPosition + new Vector2(-44f, 0f); // clear of the boss's level on the left

            _socketImage = _socket.AddComponent<Image>();
            _socketImage.sprite = captionImage.sprite;
            _socketImage.type = captionImage.type;
            _socketImage.raycastTarget = true;

            _icon = HudFactory.Icon("charm", _socket.transform);
            // The socket image takes the pointer for the tooltip, and the icon on top is
            // non-raycast so it does not block that hover.
            _icon.raycastTarget = false;
            var iconRect = _icon.rectTransform;
            iconRect.anchorMax = iconRect.anchorMin = new Vector2(0.5f, 0.5f);
            iconRect.sizeDelta = new Vector2(24f, 24f);
            iconRect.anchoredPosition = Vector2.zero;

            _tooltip = _socket.AddComponent<Il2Cpp.UIShowToolTip>();
            _tooltip.enabled = true; // AddComponent does not call OnEnable, so the slots are dormant until this is set
        }
    }
}
