/*
 * Keeps one skills window and one journal page button alive across bestiary updates, and decides
 * when the window is redrawn. OnBestiaryUpdate hides everything unless the feature is on and an
 * active journal's Bestiary tab shows a monster. Otherwise it creates the window and button once,
 * records the shown monster, and reopens the window when the feature's open flag asks for it.
 * Render rebuilds the content only when the monster or locale differs from the last draw,
 * remembered in _rendered and _renderedLocale. _shown records that this controller opened the
 * window, so a close made elsewhere can clear the open flag.
 */
using System.Collections.Generic;
using Il2Cpp;
using PocketCompendium.Core;
using PocketCompendium.Core.Text;
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Features.BestiaryPages.Ui
{
    /// <summary>
    /// Owns the monster skills window and the journal button that opens it. The window is
    /// redrawn whenever the shown monster or the locale changes.
    /// </summary>
    internal static class SkillsPanelController
    {
        private static SkillsWindow _window;
        private static PageButton _button;
        private static Monster _current;
        private static Monster _rendered;
        private static string _renderedLocale;
        private static bool _shown;

        internal static Selectable VisibleButton => _button?.VisibleSelectable;

        internal static IReadOnlyList<Selectable> VisibleEntries =>
            _window == null || !_window.IsOpen ? System.Array.Empty<Selectable>() : _window.Entries;

        /// <summary>
        /// Returns true only when the selected object is one of the open window's entries. It
        /// scrolls that entry into view and shows its tooltip, so pad selection acts like hovering.
        /// </summary>
        internal static bool ShowFocused(UnityEngine.GameObject selected)
        {
            foreach (var entry in VisibleEntries)
            {
                if (entry == null || entry.gameObject != selected) continue;

                _window.ScrollIntoView(entry.GetComponent<RectTransform>());

                var tooltip = entry.GetComponent<UIShowToolTip>();
                if (tooltip != null && tooltip.enabled) tooltip.ShowToolTip();
                return true;
            }
            return false;
        }

        /// <summary>Called from the journal's bestiary update.</summary>
        public static bool OnBestiaryUpdate(UIBestiaryDetail detail)
        {
            var journal = UIJournal.singleton;
            if (!BestiaryPagesFeature.ShowSkillsButton
                || detail == null || detail.monster == null
                || journal == null || journal.panel == null
                || !journal.panel.activeSelf || journal.currentTab != "Bestiary")
            {
                Hide();
                return false;
            }

            _window ??= new SkillsWindow(Close);
            _button ??= new PageButton("PC_SkillsButton", Toggle);

            _current = detail.monster;
            _button.EnsureCreated(journal);
            _button.Show(GameText.Term("Skills", "Skills"), Color.white, 0);

            // The window was shown but is closed now: switch the open flag off too.
            if (_shown && !_window.IsOpen)
            {
                _shown = false;
                BestiaryPagesFeature.SkillsWindowOpen = false;
            }

            // The open flag keeps the window up from one monster to the next.
            if (BestiaryPagesFeature.SkillsWindowOpen && !_window.IsOpen) Show();

            // Comparing both remembered values means a locale switch redraws the same monster. A
            // closed window is never redrawn, and the _rendered that Show clears forces the first
            // draw after opening.
            if (_window.IsOpen && (_current != _rendered || _renderedLocale != EntityNameLocalization.LocaleCode)) Render();

            _window.Update();
            return true;
        }

        internal static void Hide()
        {
            _button?.Hide();
            _shown = false;
            _window?.SetOpen(false);
        }

        private static void Show()
        {
            _window.SetOpen(true);
            // Read back from IsOpen because SetOpen does nothing while the window cannot be
            // created yet.
            _shown = _window.IsOpen;
            _rendered = null;
        }

        private static void Toggle()
        {
            if (_window.IsOpen) Close();
            else
            {
                BestiaryPagesFeature.SkillsWindowOpen = true;
                Show();
                Render();
            }
        }

        /// <summary>Closes the window and switches the open flag back off too.</summary>
        private static void Close()
        {
            _shown = false;
            _window.SetOpen(false);
            BestiaryPagesFeature.SkillsWindowOpen = false;
        }

        private static void Render()
        {
            // With no monster seen yet there is nothing to draw, and _rendered keeps its old
            // value.
            if (_current == null) return;
            _window.SetHeading(GameText.MonsterName(_current), _current.level.current);
            SkillsContent.Build(_window, _current);
            _rendered = _current;
            _renderedLocale = EntityNameLocalization.LocaleCode;
        }
    }
}
