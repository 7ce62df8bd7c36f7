/*
 * Builds one settings page as an ordered list of rows, backed by a single MelonPreferences
 * category named from the prefix plus the page id. Builder calls such as Toggle, Choice, Chips and
 * Range create the stored entries and append rows in call order, and the page keeps that order.
 * Section, Note and Action add rows that store nothing. NotifyChanged writes the category to file
 * and then raises Changed, and ResetShown walks the rows to put each shown setting back to its
 * default.
 */
using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using Il2CppTMPro;

namespace PocketCompendium.Core.Settings
{
    // A page is data: its categories and rows.
    public sealed class SettingsPage
    {
        /// <summary>
        /// Prepended to every page id so that each page gets its own category identifier, kept
        /// apart from other categories in the same preferences file.
        /// </summary>
        private const string CategoryPrefix = "PocketCompendium_";

        private readonly MelonPreferences_Category _category;
        private readonly List<SettingRow> _rows = new();

        public SettingsPage(string id, string title)
        {
            Id = id;
            Title = title;
            _category = MelonPreferences.CreateCategory(CategoryPrefix + id, "Pocket Compendium: " + title);
        }

        public string Id { get; }
        public string Title { get; }
        public IReadOnlyList<SettingRow> Rows => _rows;

        public event Action Changed;

        public void Section(string title) => _rows.Add(new SectionRow(title));

        public void Note(string text) => _rows.Add(new NoteRow(text));

        public void Action(string label, string button, string help, Action run)
            => _rows.Add(new ActionRow(label, button, help, run));

        /// <summary>
        /// With shown false the entry is still created and returned, but no row is added, so this
        /// page's row loops never see it; Chips uses this for its per-chip toggles.
        /// </summary>
        public ToggleSetting Toggle(string key, bool defaultValue, string label, string help = null,
            bool shown = true)
        {
            var setting = new ToggleSetting(this, _category.CreateEntry(key, defaultValue, label), label, help,
                defaultValue);
            if (shown)
                _rows.Add(setting);
            return setting;
        }

        public ChoiceSetting<T> Choice<T>(string key, T defaultValue, string label, string help,
            params (T Value, string Name)[] options) where T : struct, Enum
        {
            // The enum is stored by its ToString name rather than its number, so the entry holds a
            // member name as text.
            var setting = new ChoiceSetting<T>(this, _category.CreateEntry(key, defaultValue.ToString(), label),
                label, help, options, defaultValue);
            _rows.Add(setting);
            return setting;
        }

        /// <summary>
        /// Each chip becomes a hidden toggle labelled with its short name, and only the combined
        /// row is added; three chips give three stored entries but one row.
        /// </summary>
        public ChipsSetting Chips(string label, string help,
            params (string Key, bool Default, string Short, Func<Color> Color)[] chips)
        {
            var items = new Chip[chips.Length];
            for (var i = 0; i < chips.Length; i++)
            {
                var (key, value, name, color) = chips[i];
                items[i] = new Chip(Toggle(key, value, name, shown: false), name, color);
            }
            var setting = new ChipsSetting(this, label, help, items);
            _rows.Add(setting);
            return setting;
        }

        public RangeSetting Range(string key, int defaultFrom, int defaultTo, int min, int max,
            string label, string help, Func<bool> enabled)
        {
            // A range is two integer entries, the key with From and with To appended; min, max and
            // the enabled callback go to the setting only, not to the stored entries.
            var setting = new RangeSetting(this, _category.CreateEntry(key + "From", defaultFrom, label),
                _category.CreateEntry(key + "To", defaultTo, label), label, help, defaultFrom, defaultTo, min, max,
                enabled);
            _rows.Add(setting);
            return setting;
        }

        // Stored values that are managed rather than shown, kept in the same category.
        public MelonPreferences_Entry<T> Stored<T>(string key, T defaultValue)
            => _category.CreateEntry(key, defaultValue, key);

        public void Save() => _category.SaveToFile(false);

        /// <summary>
        /// Only rows that are Setting instances are reset; hidden toggles made with shown false are
        /// not in the list, so this loop does not reach them directly.
        /// </summary>
        public void ResetShown()
        {
            foreach (var row in _rows)
            {
                if (row is Setting setting)
                    setting.Reset();
            }
        }

        /// <summary>
        /// Saves before raising Changed, so the category is already on disk by the time handlers
        /// run.
        /// </summary>
        internal void NotifyChanged()
        {
            Save();
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Marker base for everything a page can hold; the row types below carry only the data needed
    /// to show them.
    /// </summary>
    public abstract class SettingRow
    {
    }

    public sealed class SectionRow : SettingRow
    {
        public SectionRow(string title) => Title = title;
        public string Title { get; }
    }

    public sealed class NoteRow : SettingRow
    {
        public NoteRow(string text) => Text = text;
        public string Text { get; }
    }

    public sealed class ActionRow : SettingRow
    {
        public ActionRow(string label, string button, string help, Action run)
        {
            Label = label;
            Button = button;
            Help = help;
            Run = run;
        }

        public string Label { get; }
        public string Button { get; }
        public string Help { get; }
        public Action Run { get; }
    }
}
