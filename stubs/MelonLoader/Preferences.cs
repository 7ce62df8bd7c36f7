// Stand-in for MelonLoader's preferences: categories of entries, saved to and read from
// UserData/MelonPreferences.cfg (one "[Category]" line, then "Key = value" lines with JSON values).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace MelonLoader
{
    public static class MelonPreferences
    {
        internal static readonly Dictionary<string, MelonPreferences_Category> Categories = new();

        /// <summary>The file as read at start, by category and key, for entries not created yet.</summary>
        internal static readonly Dictionary<string, Dictionary<string, string>> Stored = new();

        private static string FilePath => Path.Combine(Utils.MelonEnvironment.UserDataDirectory, "MelonPreferences.cfg");

        /// <summary>
        /// The display name is ignored here, while MelonLoader keeps it on the category.
        /// </summary>
        public static MelonPreferences_Category CreateCategory(string identifier, string displayName) =>
            Categories.TryGetValue(identifier, out var found) ? found : Categories[identifier] = new MelonPreferences_Category(identifier);

        internal static void Load()
        {
            Categories.Clear();
            Stored.Clear();
            if (!File.Exists(FilePath)) return;
            Dictionary<string, string> category = null;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                if (line.StartsWith('[') && line.EndsWith(']'))
                    Stored[line[1..^1]] = category = new Dictionary<string, string>();
                else if (category != null && line.IndexOf(" = ", StringComparison.Ordinal) is var at and > 0)
                    category[line[..at]] = line[(at + 3)..];
            }
        }

        /// <summary>
        /// Values are written as JSON after " = " lines, where MelonLoader writes the file as TOML.
        /// </summary>
        internal static void Save()
        {
            var text = new StringBuilder();
            foreach (var name in Stored.Keys.Union(Categories.Keys).OrderBy(n => n, StringComparer.Ordinal))
            {
                var values = Stored.TryGetValue(name, out var stored) ? new Dictionary<string, string>(stored) : new();
                if (Categories.TryGetValue(name, out var category))
                    foreach (var entry in category.Entries) values[entry.Identifier] = entry.Serialized;
                text.Append('[').Append(name).Append("]\n");
                foreach (var (key, value) in values) text.Append(key).Append(" = ").Append(value).Append('\n');
                text.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, text.ToString());
        }
    }

    public sealed class MelonPreferences_Category
    {
        internal readonly List<MelonPreferences_Entry> Entries = new();

        internal MelonPreferences_Category(string identifier) => Identifier = identifier;

        public string Identifier { get; }

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName)
        {
            if (Entries.FirstOrDefault(e => e.Identifier == identifier) is MelonPreferences_Entry<T> existing)
                return existing;
            var entry = new MelonPreferences_Entry<T>(identifier, defaultValue);
            if (MelonPreferences.Stored.TryGetValue(Identifier, out var stored) && stored.TryGetValue(identifier, out var text))
            {
                try { entry.Value = JsonSerializer.Deserialize<T>(text); }
                catch (JsonException) { }
            }
            Entries.Add(entry);
            return entry;
        }

        /// <summary>
        /// The flag is ignored and nothing is logged, and every category is rewritten, not just
        /// this one.
        /// </summary>
        public void SaveToFile(bool printMessage) => MelonPreferences.Save();
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; protected init; }
        internal abstract string Serialized { get; }
    }

    public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        internal MelonPreferences_Entry(string identifier, T defaultValue)
        {
            Identifier = identifier;
            Value = defaultValue;
        }

        public T Value { get; set; }
        internal override string Serialized => JsonSerializer.Serialize(Value);
    }
}
