/*
 * Keeps the set of watched monster keys as a sorted string array, stored in an entry on its own
 * settings page and loaded once at construction. Toggle flips one key, writes and saves the whole
 * list, and raises Version so readers can notice the change.
 */
using System;
using System.Collections.Generic;
using MelonLoader;
using PocketCompendium.Core.Settings;

namespace PocketCompendium.Core.Tracking
{
    public sealed class Watchlist
    {
        private readonly SettingsPage _page;
        private readonly MelonPreferences_Entry<string[]> _entry;
        private readonly HashSet<string> _keys = new(StringComparer.Ordinal);

        public Watchlist()
        {
            _page = new SettingsPage("Watchlist", "Watchlist");
            _entry = _page.Stored<string[]>("Monsters", Array.Empty<string>());
            // A null stored array and empty keys are skipped on load.
            foreach (var key in _entry.Value ?? Array.Empty<string>())
            {
                if (!string.IsNullOrEmpty(key))
                    _keys.Add(key);
            }
            Current = this;
        }

        public static Watchlist Current { get; private set; }

        public int Version { get; private set; }

        public bool Contains(string key) => key != null && _keys.Contains(key);

        public void Toggle(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;
            if (!_keys.Remove(key))
                _keys.Add(key);
            var array = new string[_keys.Count];
            _keys.CopyTo(array);
            // Sorting makes the saved order independent of the set's internal order.
            Array.Sort(array, StringComparer.Ordinal);
            _entry.Value = array;
            _page.Save();
            Version++;
        }
    }
}
