/*
 * Matches a zone name found in text to a zone id by comparing normalized forms, returning the
 * first table entry whose name matches, or null when none does or the text is blank.
 */
using System.Collections.Generic;

namespace PocketCompendium.Core.Text
{
    public static class ZoneNames
    {
        private const string Article = "the ";

        public static int? Match(string zoneText, IEnumerable<KeyValuePair<int, string>> zones)
        {
            var text = Normalize(zoneText);
            if (text.Length == 0)
                return null;
            foreach (var zone in zones)
            {
                if (Normalize(zone.Value) == text)
                    return zone.Key;
            }
            return null;
        }

        public static string Normalize(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return string.Empty;
            // Folds case and trims, then drops one leading "the ": "The Old Road " and "old road"
            // both become "old road".
            var folded = name.Trim().ToLowerInvariant();
            return folded.StartsWith(Article, System.StringComparison.Ordinal)
                ? folded.Substring(Article.Length).TrimStart()
                : folded;
        }
    }
}
