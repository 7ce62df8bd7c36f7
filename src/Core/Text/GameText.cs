/*
 * Wraps the game's localization calls so other code gets display text for monsters, skills,
 * classes, zones and fixed terms, with English passed through and the given fallback used when no
 * translation comes back. Zone names go through a cached table of zone ids and names, read from
 * the game's zone registry, which ZoneName and ZoneNames.Match compare against. The font helpers
 * apply the game's locale font to a label, or swap a CJK font for the default when Latin text
 * needs it.
 */
using System.Collections.Generic;

namespace PocketCompendium.Core.Text
{
    static class GameText
    {
        private const string English = "en";

        /// <summary>
        /// Compares the game's current locale code exactly, so only the bare English code counts.
        /// </summary>
        public static bool IsEnglish => Il2Cpp.EntityNameLocalization.LocaleCode == English;

        /// <summary>
        /// Cached zone table; stays null until the game has at least one named zone.
        /// </summary>
        private static List<KeyValuePair<int, string>> _zones;

        public static string MonsterName(Il2Cpp.Monster monster)
            => monster == null ? string.Empty : monster.LocalizedName();

        public static string EntityName(string canonical) => Il2Cpp.EntityNameLocalization.Get(canonical);

        public static string WithEntityNames(string text)
            => string.IsNullOrEmpty(text) ? string.Empty : Il2Cpp.EntityNameLocalization.LocalizeReferences(text);

        public static string SkillName(Il2Cpp.ScriptableSkill skill)
            => skill == null ? string.Empty : skill.LocalizedDisplayName();

        /// <summary>
        /// The fallback is returned when the localizer yields null.
        /// </summary>
        public static string Term(string key, string fallback)
            => Il2Cpp.UITutorial.Localize(key, fallback) ?? fallback;

        public static string Level(int level) => Term("level", "Level") + " " + level;
        public static string FullDurability()
            => Il2Cpp.ScriptableItem.LocalizedDurabilityPercent(100);

        public static string ClassName(string className)
        {
            // Blank names and the English locale return the input unchanged, with null turned into
            // an empty string.
            if (string.IsNullOrWhiteSpace(className) || IsEnglish)
                return className ?? string.Empty;
            // Only the eight known classes are looked up, by trimmed lowercase token, so " Wizard"
            // is tried as class.wizard, while any other name comes back as given.
            var token = className.Trim().ToLowerInvariant();
            if (!PlayerClasses.Contains(token))
                return className;
            // If the class term is missing, the bare token is tried as a general term before
            // falling back to the original name.
            return Il2Cpp.ScriptableItem.LocalizedTerm("class." + token, null)
                ?? Term(token, className);
        }

        public static string ZoneName(string zoneText, int zoneId)
        {
            var zones = Zones();
            // Free text wins over the id: it is matched to an id by normalized name and localized
            // through that id, and text that matches nothing is shown as given.
            if (!string.IsNullOrWhiteSpace(zoneText))
            {
                if (IsEnglish)
                    return zoneText;
                var matched = ZoneNames.Match(zoneText, zones);
                return matched == null ? zoneText : Il2Cpp.ScriptableItem.LocalizedZoneName(matched.Value, zoneText);
            }
            // Without text the id is looked up in the table; an id not in it yields an empty
            // string.
            foreach (var zone in zones)
            {
                if (zone.Key == zoneId)
                    return IsEnglish ? zone.Value : Il2Cpp.ScriptableItem.LocalizedZoneName(zoneId, zone.Value);
            }
            return string.Empty;
        }

        public static void ApplyFont(Il2CppTMPro.TMP_Text label)
        {
            if (label != null)
                Il2Cpp.EntityNameLocalization.ApplyFont(label);
        }

        /// <summary>
        /// Returns the default TMP font when the candidate is null or is one of the tutorial's
        /// Japanese or Chinese fonts, so Latin text is not drawn with a CJK asset; any other font
        /// is kept.
        /// </summary>
        public static Il2CppTMPro.TMP_FontAsset LatinFont(Il2CppTMPro.TMP_FontAsset candidate)
        {
            var tutorial = Il2Cpp.UITutorial.singleton;
            var cjk = candidate != null && tutorial != null
                && (candidate == tutorial.jaFont || candidate == tutorial.zhFont);
            return candidate == null || cjk ? Il2CppTMPro.TMP_Settings.defaultFontAsset : candidate;
        }

        // An empty result is never cached, so a later call picks up the table once the game
        // has one.
        internal static List<KeyValuePair<int, string>> Zones()
        {
            if (_zones != null)
                return _zones;
            var zones = new List<KeyValuePair<int, string>>();
            if (Il2Cpp.ZoneInfo.zones != null)
            {
                var enumerator = Il2Cpp.ZoneInfo.zones.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var pair = enumerator.Current;
                    // Zones without an object or with a blank name are skipped, so they can never
                    // match.
                    if (pair.Value != null && !string.IsNullOrWhiteSpace(pair.Value.name))
                        zones.Add(new KeyValuePair<int, string>(pair.Key, pair.Value.name));
                }
            }
            if (zones.Count > 0)
                _zones = zones;
            return zones;
        }

        private static readonly HashSet<string> PlayerClasses = new(System.StringComparer.Ordinal)
        {
            "warrior", "cleric", "druid", "ranger", "rogue", "wizard", "bard", "necromancer",
        };
    }
}
