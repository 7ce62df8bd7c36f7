/*
 * Builds and drives a scrolling side window cloned from the game's quest panel and attached to the
 * right of the journal panel. EnsureCreated makes it lazily once both panels exist, and SetOpen
 * calls it first. SkillsContent fills Content and then calls SetContentHeight. Scrolling is done
 * by hand: _scroll is how far the content is moved up, clamped between zero and Overflow, the
 * amount the content is taller than the masked viewport. Place moves the content and redraws the
 * track and thumb from that value; Update feeds it from the mouse wheel and ScrollIntoView from
 * pad selection.
 */
using System;
using System.Collections.Generic;
using Il2Cpp;
using Il2CppTMPro;
using PocketCompendium.Core.Text;
using PocketCompendium.Core.Ui;
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Features.BestiaryPages.Ui
{
    /// <summary>
    /// A scrolling window of a monster's own skills, with their damage and timing: the
    /// quest journal frame, scaled to a column of skill cards.
    /// </summary>
    internal sealed class SkillsWindow
    {
        public const float Width = 520f;

        private const float Gap = 10f;
        /// <summary>
        /// The viewport starts ContentTop below the window's top, leaving room for the title and
        /// subtitle, and is the journal panel's height minus ContentTop and ContentBottom tall.
        /// </summary>
        private const float ContentTop = 74f;
        private const float ContentBottom = 24f;
        private const float ScrollStep = 40f;
        private const float MinThumb = 24f;
        private const string WindowName = "PC_SkillsWindow";

        private static readonly Color TrackColor = new(1f, 1f, 1f, 0.06f);
        private static readonly Color ThumbColor = new(0.918f, 0.875f, 0.647f, 0.5f);

        private readonly Action _onClose;
        private GameObject _root;
        private RectTransform _rect;
        private TextMeshProUGUI _title;
        private TextMeshProUGUI _subtitle;
        private RectTransform _viewport;
        private RectTransform _content;
        private Image _track;
        private Image _thumb;
        private float _contentHeight;
        private float _scroll;

        /// <summary>The selectable entries of the current content, one per skill.</summary>
        public List<Selectable> Entries { get; } = new();

        public SkillsWindow(Action onClose)
        {
            _onClose = onClose;
        }

        public bool IsOpen
        {
            get { return _root != null && _root.activeSelf; }
        }

        public RectTransform Content
        {
            get { return _content; }
        }

        public bool EnsureCreated()
        {
            // Built once and reused; false is returned while the journal or quest panel is
            // missing, and SetOpen then does nothing.
            if (_root != null) return true;

            var journal = UIJournal.singleton;
            var quests = UIQuests.singleton;
            if (journal == null || journal.panel == null || quests == null || quests.panel == null) return false;

            // A copy of the quest panel: its title, number and close button are kept
            // and only the quest lists are removed.
            var holder = new GameObject("PC_SkillsWindowHolder");
            // The holder is made inactive before cloning, so the copied quest panel sits under an
            // inactive parent while its quest lists are removed.
            holder.SetActive(false);
            holder.transform.SetParent(journal.panel.transform, false);

            var root = UnityEngine.Object.Instantiate(quests.panel, holder.transform);
            root.name = WindowName;
            root.SetActive(false);

            foreach (string name in new[] { "Quests", "ActiveQuests", "CompletedQuests" })
            {
                var child = root.transform.Find(name);
                if (child == null) continue;
                child.gameObject.SetActive(false);
                // Deactivated first because Destroy only takes effect at the end of the frame.
                UnityEngine.Object.Destroy(child.gameObject);
            }

            // Placed just right of the journal panel, at its full height.
            var panel = journal.panel.GetComponent<RectTransform>();
            _rect = root.GetComponent<RectTransform>();
            // Anchored to the panel's top-right corner with a top-left pivot, so the position
            // (Gap, 0) puts the window's left edge Gap pixels right of the panel, with the top
            // edges level.
            _rect.anchorMax = _rect.anchorMin = new Vector2(1f, 1f);
            _rect.pivot = new Vector2(0f, 1f);
            _rect.sizeDelta = new Vector2(Width, panel.rect.height);
            _rect.anchoredPosition = new Vector2(Gap, 0f);

            _title = root.transform.Find("Title/TitleText").GetComponent<TextMeshProUGUI>();
            Pin(root.transform.Find("Title"), new Vector2(0.5f, 1f), new Vector2(0f, -6f));

            _subtitle = root.transform.Find("NumberQuestsText").GetComponent<TextMeshProUGUI>();
            Pin(_subtitle.transform, new Vector2(0.5f, 1f), new Vector2(0f, -50f));

            var close = root.transform.Find("ButtonClose");
            Pin(close, new Vector2(1f, 1f), new Vector2(-30f, -30f));

            var button = close.GetComponent<Button>();
            // A fresh click event replaces whatever listeners the copied close button had, so
            // clicking it runs only the onClose given to the constructor.
            button.onClick = new Button.ButtonClickedEvent();
            var onClose = _onClose;
            button.onClick.AddListener(new Action(() => onClose()));

            _viewport = HudFactory.Rect("PC_SkillsViewport", root.transform).GetComponent<RectTransform>();
            HudFactory.TopLeft(_viewport, 0f, ContentTop, Width, panel.rect.height - ContentTop - ContentBottom);
            // RectMask2D clips the content to the viewport, so rows scrolled above or below it are
            // hidden.
            _viewport.gameObject.AddComponent<RectMask2D>();

            _content = HudFactory.Rect("PC_SkillsContent", _viewport).GetComponent<RectTransform>();
            HudFactory.TopLeft(_content, 0f, 0f, Width, 0f);

            // A plain track and thumb showing the scroll position.
            _track = HudFactory.Box("PC_SkillsTrack", root.transform, TrackColor);
            _thumb = HudFactory.Box("PC_SkillsThumb", root.transform, ThumbColor);

            // Moved onto the journal panel before the holder is destroyed, since destroying the
            // holder would take its children with it.
            root.transform.SetParent(journal.panel.transform, false);
            UnityEngine.Object.Destroy(holder);

            _root = root;
            return true;
        }

        public void SetOpen(bool open)
        {
            if (!EnsureCreated()) return;
            if (_root.activeSelf != open) _root.SetActive(open);
            // Made the journal panel's last child so it draws over its siblings.
            if (open) _root.transform.SetAsLastSibling();
        }

        public void SetHeading(string monsterName, int level)
        {
            if (_title == null) return;

            // Re-applied on every refresh.
            GameText.ApplyFont(_title);
            _title.text = GameText.Term("Skills", "Skills").ToUpperInvariant();

            GameText.ApplyFont(_subtitle);
            _subtitle.text = monsterName + " · " + GameText.Level(level);
        }

        public void SetContentHeight(float height)
        {
            _contentHeight = height;
            _content.sizeDelta = new Vector2(Width, height);
            // New content always starts scrolled to the top.
            _scroll = 0f;
            Place();
        }

        public void Update()
        {
            if (!IsOpen) return;

            // Scrolls on the mouse wheel while the pointer is over the content.
            float overflow = Overflow();
            if (overflow > 0f
                && !Mathf.Approximately(Pointer.Scroll, 0f)
                && Pointer.Over(_viewport))
            {
                // Example: with overflow 300 and _scroll 100, a wheel value of 1 gives 100 - 40 =
                // 60, showing earlier rows; the clamp keeps the result within 0 to 300.
                _scroll = Mathf.Clamp(_scroll - Pointer.Scroll * ScrollStep, 0f, overflow);
                Place();
            }
        }

        /// <summary>Brings one entry into view, for when the pad moves the selection to it.</summary>
        public void ScrollIntoView(RectTransform entry)
        {
            // The content is anchored to the top, so an entry's position is its distance
            // down from the top edge.
            float top = -entry.anchoredPosition.y;
            float bottom = top + entry.sizeDelta.y;
            float height = _viewport.rect.height;

            // Keeps a 6 px margin: an entry above the view ends up 6 px below the top edge, and
            // one below ends 6 px above the bottom. An entry already in view leaves _scroll alone.
            // Example: viewport 400, _scroll 0, entry top 500 and height 40 give 546 - 400 = 146.
            if (top - 6f < _scroll) _scroll = top - 6f;
            else if (bottom + 6f > _scroll + height) _scroll = bottom + 6f - height;

            _scroll = Mathf.Clamp(_scroll, 0f, Overflow());
            Place();
        }

        private float Overflow()
        {
            return Mathf.Max(0f, _contentHeight - _viewport.rect.height);
        }

        private void Place()
        {
            _content.anchoredPosition = new Vector2(0f, _scroll);
            float overflow = Overflow();

            bool scrolling = overflow > 0f;
            _track.enabled = scrolling;
            _thumb.enabled = scrolling;
            if (!scrolling) return;

            float viewport = _viewport.rect.height;
            float track = viewport - 8f;
            // The thumb is the track scaled by the visible share of the content, at least MinThumb
            // long; for example, viewport 408 gives track 400, and content 816 then gives a 200 px
            // thumb.
            float thumb = Mathf.Max(MinThumb, track * (viewport / _contentHeight));
            HudFactory.TopLeft(_track, Width - 16f, ContentTop + 4f, 4f, track);
            // The thumb travels track minus thumb pixels, so when _scroll equals overflow it sits
            // at the bottom of the track.
            HudFactory.TopLeft(_thumb, Width - 16f, ContentTop + 4f + (track - thumb) * (_scroll / overflow), 4f, thumb);
        }

        /// <summary>Sets a control's anchors together, then its own position.</summary>
        private static void Pin(Transform child, Vector2 anchor, Vector2 position)
        {
            // A control missing from the copied panel is skipped.
            if (child == null) return;
            var rect = child.GetComponent<RectTransform>();
            rect.anchorMin = rect.anchorMax = anchor;
            rect.anchoredPosition = position;
        }
    }
}
