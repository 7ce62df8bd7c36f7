/*
 * Holds a client's record for each monster: the last death time, how that death was learned and
 * when the monster was last seen up. It writes these records as tab-separated text. Tracker feeds
 * it sightings of placed monsters plus kill and renewal notices, and a true result from any of
 * these methods is what marks the memory for saving. Parse reads back what Serialize writes and
 * drops what it cannot read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PocketCompendium.Core.Tracking
{
    public sealed class MonsterMemory
    {
        public double? DeathAt;
        public StateSource DeathSource;
        public double? SeenUpAt;

        /// <summary>
        /// A death counts only if it is no older than the last sighting up, and a tie counts as
        /// dead. Example: death at 100 and seen up at 120 means the monster came back.
        /// </summary>
        public bool KnowsDeath => DeathAt != null && (SeenUpAt == null || DeathAt.Value >= SeenUpAt.Value);
    }

    public sealed class WorldMemory
    {
        private const string Header = "# Pocket Compendium world memory 1";
        private const double SawItDieSeconds = 3;

        private readonly Dictionary<string, MonsterMemory> _monsters = new(StringComparer.Ordinal);

        public int Count => _monsters.Count;

        public MonsterMemory Find(string key) => _monsters.TryGetValue(key, out var memory) ? memory : null;

        public bool Observe(string key, SpawnRules rules, in ClientReading reading, double now)
        {
            if (!reading.Spawned)
                return false;
            if (reading.Alive)
            {
                // A living monster that does not count as up leaves no record.
                if (!SpawnResolver.CountsAsUp(rules, reading.Engaged, now))
                    return false;
                Get(key).SeenUpAt = now;
                return true;
            }
            var memory = Get(key);
            // A known death still inside its respawn wait is kept. Example: death 900, wait 300,
            // now 1000 leaves 900.
            if (memory.KnowsDeath && memory.DeathAt.Value + rules.KillToRespawnSeconds > now)
                return false;
            // Seen up within SawItDieSeconds of now means the death itself was watched.
            var sawItDie = memory.SeenUpAt != null && now - memory.SeenUpAt.Value <= SawItDieSeconds;
            // Otherwise the corpse is assumed to have lain for CorpseSeconds, though no longer than
            // since the last sighting. Example: now 1000 and CorpseSeconds 60 set the death to 940,
            // or to 990 when the monster was last seen up at 990.
            memory.DeathAt = sawItDie ? now : Math.Max(now - rules.CorpseSeconds, memory.SeenUpAt ?? double.MinValue);
            memory.DeathSource = sawItDie ? StateSource.SeenDeath : StateSource.SeenCorpse;
            return true;
        }

        public bool KillNotice(string key, SpawnRules rules, double now)
        {
            var memory = Get(key);
            // A notice within CorpseSeconds of a known death is taken as the same kill. Example:
            // death 940, corpse time 60, notice at 990 is ignored.
            if (memory.KnowsDeath && now - memory.DeathAt.Value <= rules.CorpseSeconds)
                return false;
            memory.DeathAt = now;
            memory.DeathSource = StateSource.KillNotice;
            return true;
        }

        public bool Renewal(string key, SpawnRules rules, double now)
        {
            var memory = Find(key);
            if (memory == null || !memory.KnowsDeath)
                return false;
            // Backdates the death so the respawn wait ends now. Example: now 2000 and wait 300
            // give 1700; a death at 1800 moves to 1700, while one at 1600 is kept.
            var renewed = now - rules.KillToRespawnSeconds;
            // Already known to be at least this old.
            if (memory.DeathAt.Value <= renewed)
                return false;
            memory.DeathAt = renewed;
            memory.DeathSource = StateSource.Renewal;
            return true;
        }

        public string Serialize()
        {
            // A header line, then one line per monster: key, death time, source name (blank
            // without a death) and seen-up time, separated by tabs.
            var builder = new StringBuilder(Header).Append('\n');
            foreach (var entry in _monsters)
            {
                var memory = entry.Value;
                builder.Append(entry.Key).Append('\t')
                    .Append(FormatNumber(memory.DeathAt)).Append('\t')
                    .Append(memory.DeathAt != null ? memory.DeathSource.ToString() : "").Append('\t')
                    .Append(FormatNumber(memory.SeenUpAt)).Append('\n');
            }
            return builder.ToString();
        }

        public static WorldMemory Parse(string text)
        {
            var memory = new WorldMemory();
            var lines = text.Split('\n');
            // A file without the exact header is ignored as a whole.
            if (lines.Length == 0 || lines[0].TrimEnd('\r') != Header)
                return memory;
            for (var i = 1; i < lines.Length; i++)
            {
                var fields = lines[i].TrimEnd('\r').Split('\t');
                // Lines without exactly four fields or without a key are skipped, which includes
                // the empty line after the final newline.
                if (fields.Length != 4 || fields[0].Length == 0)
                    continue;
                var row = new MonsterMemory { DeathAt = ParseNumber(fields[1]), SeenUpAt = ParseNumber(fields[3]) };
                if (row.DeathAt != null)
                {
                    // A death with an unknown source drops the whole row, its sighting included.
                    if (!Enum.TryParse(fields[2], out StateSource source))
                        continue;
                    row.DeathSource = source;
                }
                // A repeated key keeps its last line.
                memory._monsters[fields[0]] = row;
            }
            return memory;
        }

        private MonsterMemory Get(string key)
        {
            if (!_monsters.TryGetValue(key, out var memory))
            {
                memory = new MonsterMemory();
                _monsters[key] = memory;
            }
            return memory;
        }

        /// <summary>
        /// "R" with the invariant culture gives text that parses back to the same double in any
        /// locale; null becomes an empty field.
        /// </summary>
        private static string FormatNumber(double? value) =>
            value?.ToString("R", CultureInfo.InvariantCulture) ?? "";

        /// <summary>
        /// Empty or unreadable fields become null.
        /// </summary>
        private static double? ParseNumber(string field) =>
            double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;
    }
}
