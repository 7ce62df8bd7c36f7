/*
 * Tracks the respawn state of every catalogued monster in the current world, driven by Update
 * being called with whether tracking is wanted. Run ends the session when tracking stops or the
 * player leaves, and starts a new one whenever the world key changes, rebuilding the catalogue
 * and, on a client, loading that world's memory file. Every half second Refresh reads server time,
 * rescans live clones each second and resolves every monster. A host reads the game objects
 * directly, while a client combines what it sees, kill and renewal notices and states sent by its
 * server. Client memory is written at most every ten seconds while it has changes, and again when
 * the session ends.
 */
using System.Collections.Generic;
using System.IO;
using Il2CppInterop.Runtime;
using MelonLoader.Utils;
using UnityEngine;

namespace PocketCompendium.Core.Tracking
{
    public sealed class Tracker
    {
        /// <summary>
        /// All intervals are in unscaled seconds, so they run at real speed whatever the game's
        /// time scale.
        /// </summary>
        private const float RefreshSeconds = 0.5f;
        private const float CloneScanSeconds = 1f;
        private const float SaveSeconds = 10f;
        private const float ClockGraceSeconds = 10f;
        /// <summary>
        /// World key used when this process is running the server; every other key is built from a
        /// network address.
        /// </summary>
        private const string HostWorld = "host";

        private readonly List<TrackedMonster> _monsters = new();
        private readonly Dictionary<string, TrackedMonster> _byKey = new(System.StringComparer.Ordinal);
        /// <summary>
        /// Exact states received from the server, by monster key; on a client they take precedence
        /// over locally derived states.
        /// </summary>
        private readonly Dictionary<string, TrackedState> _shared = new(System.StringComparer.Ordinal);

        private string _world;
        private bool _host;
        private WorldMemory _memory;
        /// <summary>
        /// Set whenever memory changes, and cleared only after a successful write.
        /// </summary>
        private bool _memoryChanged;
        private float _sessionStart;
        private float _nextRefresh;
        private float _nextCloneScan;
        private float _nextSave;
        /// <summary>
        /// The notice patches are installed once per tracker, not once per session.
        /// </summary>
        private bool _patched;

        public Tracker()
        {
            // The most recently constructed tracker is the one exposed as Current.
            Current = this;
        }

        public static Tracker Current { get; private set; }

        public IReadOnlyList<TrackedMonster> Monsters => _monsters;
        public bool Ready { get; private set; }

        // A client is exact once its server has supplied timings; the host reads the live
        // object itself.
        public bool Exact => _host || _shared.Count > 0;

        public double Now { get; private set; }
        public int Version { get; private set; }
        public int Session { get; private set; }
        public bool Failed { get; private set; }

        /// <summary>
        /// A null key returns null before reaching the dictionary, whose lookup would throw on
        /// null.
        /// </summary>
        public TrackedMonster Find(string key) =>
            key != null && _byKey.TryGetValue(key, out var found) ? found : null;

        public void Update(bool wanted)
        {
            // Once an error has stopped tracking, it stays stopped for the life of this tracker;
            // nothing here clears Failed.
            if (Failed)
                return;
            try
            {
                Run(wanted);
            }
            catch (System.Exception error)
            {
                // A bad session must never take the game down with it.
                Failed = true;
                Forget();
                Log.Error($"Respawn tracking stopped after an error: {error}");
            }
        }

        public void EndSession()
        {
            // Safe to call with no session; changed memory is written before everything is
            // cleared, so leaving a world keeps its last observations.
            if (_world == null)
                return;
            if (_memoryChanged)
                Save();
            Forget();
        }

        private void Run(bool wanted)
        {
            // Any missing prerequisite ends the session, so leaving the world or turning tracking
            // off saves and clears right away.
            if (!wanted || !Game.GameAccess.InWorld || Game.GameAccess.LocalPlayer == null
                || Il2Cpp.GameManager.singleton == null)
            {
                EndSession();
                return;
            }
            var world = WorldKey();
            // A change of world ends the old session first, so its memory is saved under the old
            // key before the new one loads.
            if (world != _world)
            {
                EndSession();
                StartSession(world);
            }
            var now = Time.unscaledTime;
            // At most one refresh per RefreshSeconds of real time; ApplyShared can zero this
            // deadline to force the next one.
            if (now < _nextRefresh)
                return;
            _nextRefresh = now + RefreshSeconds;
            Refresh(now);
            // The first save of a session waits at least SaveSeconds from its start.
            if (_memoryChanged && now >= _nextSave)
            {
                _nextSave = now + SaveSeconds;
                Save();
            }
        }

        internal void ApplyShared(Dictionary<string, TrackedState> states)
        {
            // Hosts never take shared states, and states arriving with no session are dropped.
            if (_world == null || _host)
                return;
            foreach (var entry in states)
                _shared[entry.Key] = entry.Value;
            // Zero makes the next Update refresh at once instead of waiting out the interval.
            _nextRefresh = 0;
        }

        internal void ClearShared() => _shared.Clear();

        /// <summary>
        /// Clears the shared states too, so one server's timings never carry into another world;
        /// Session and Version keep counting.
        /// </summary>
        private void Forget()
        {
            _monsters.Clear();
            _byKey.Clear();
            _memory = null;
            _memoryChanged = false;
            _world = null;
            _shared.Clear();
            Ready = false;
        }

        internal void OnInfoMessage(string message)
        {
            // Notices matter only to clients with a refreshed session; the host reads deaths
            // directly.
            if (!Ready || _host)
                return;
            var monster = Find(KillNotice.SlainName(message));
            // Only a placed monster whose key equals the slain name parsed from the message takes
            // the notice.
            if (monster != null && monster.Placed != null && _memory.KillNotice(monster.Key, monster.Rules, Now))
                _memoryChanged = true;
        }

        internal void OnImportantMessage(string message)
        {
            if (!Ready || _host)
                return;
            // A renewal names a zone, not a monster; each placed monster in that zone that memory
            // already knows as dead is moved to respawn now.
            var zone = RenewalNotice.ZoneName(message);
            if (zone == null)
                return;
            var id = Text.ZoneNames.Match(zone, Text.GameText.Zones());
            if (id == null)
                return;
            foreach (var monster in _monsters)
            {
                if (monster.Zone != id || monster.Rules.Origin != SpawnOrigin.Placed)
                    continue;
                if (_memory.Renewal(monster.Key, monster.Rules, Now))
                    _memoryChanged = true;
            }
        }

        private void StartSession(string world)
        {
            if (!_patched)
            {
                Patching.Apply(typeof(KillNoticePatch));
                Patching.Apply(typeof(RenewalNoticePatch));
                _patched = true;
            }
            _world = world;
            Session++;
            // The host keeps no memory, so Save returns without writing.
            _host = world == HostWorld;
            _memory = _host ? null : Load(world);
            _memoryChanged = false;
            _sessionStart = Time.unscaledTime;
            _nextRefresh = 0;
            _nextCloneScan = 0;
            _nextSave = Time.unscaledTime + SaveSeconds;
            _monsters.AddRange(Catalogue.Build());
            // Indexes the catalogue by key; a repeated key keeps the last monster.
            foreach (var monster in _monsters)
                _byKey[monster.Key] = monster;
        }

        private void Refresh(float time)
        {
            var network = Game.GameAccess.NetworkManagerMmo;
            if (network == null)
                return;
            // A client waits up to ClockGraceSeconds for its network time offset, so early
            // readings are not taken before it is set. Example: a session started at 100 with the
            // offset still zero skips refreshes until 110, then goes ahead anyway.
            if (!_host && network.offsetNetworkTime <= 0 && time - _sessionStart < ClockGraceSeconds)
                return;
            Now = Game.GameAccess.ServerTime(network);
            // Ready is first set here, so notices before the first refresh are ignored.
            Ready = true;
            if (time >= _nextCloneScan)
            {
                _nextCloneScan = time + CloneScanSeconds;
                ScanClones();
            }
            foreach (var monster in _monsters)
                monster.State = _host ? ResolveHost(monster, Now) : ResolveClient(monster, Now);
            // Version rises once per refresh, so readers can tell a new pass from a repeated read.
            Version++;
        }

        private static TrackedState ResolveHost(TrackedMonster monster, double now)
        {
            var reading = default(HostReading);
            // Guards are counted for every monster, placed or not.
            CountGuards(monster.Guards, out reading.GuardsAlive, out reading.GuardsTotal);
            var placed = monster.Placed;
            if (placed == null)
            {
                // A monster with no placed object is read from its live clone, with no deadline or
                // kill tracking.
                ReadLive(monster.Live, out reading.Present, out reading.Alive, out reading.Engaged);
                return SpawnResolver.Host(monster.Rules, reading, now);
            }

            var dead = placed.state == "DEAD";
            var health = placed.health.current;
            var hidden = placed.IsHidden();
            reading.Present = true;
            reading.Started = placed.basicInfo != null;
            reading.Alive = !dead && health > 0 && !hidden;
            reading.Engaged = placed.aggroList.Count > 0;
            // Until the monster's info is set up, its deadline comes from the game's saved respawn
            // table, or zero when absent.
            reading.Deadline = reading.Started ? placed.respawnTimeEnd : SavedDeadline(monster.Key);
            reading.SummonReady = placed.respawnSummonableReady;
            // Change tracking runs before RollFailed and KilledAt are copied, so the reading
            // reflects this pass.
            NoteHostChanges(monster, reading, dead, health, hidden, now);
            reading.LastRollFailed = monster.RollFailed;
            reading.KilledAt = monster.KilledAt;
            return SpawnResolver.Host(monster.Rules, reading, now);
        }

        private static void NoteHostChanges(TrackedMonster monster, in HostReading reading,
            bool dead, int health, bool hidden, double now)
        {
            // A living monster clears both the failed roll and the kill time.
            if (reading.Alive)
            {
                monster.RollFailed = false;
                monster.KilledAt = null;
            }
            else if (dead && health == 0 && monster.WasAlive && !hidden)
            {
                // A kill is recorded only for a transition seen live: alive before, now dead with
                // zero health and not hidden.
                monster.KilledAt = now;
            }
            else if (dead && monster.WasDead && monster.LastDeadline > 0
                     && now >= monster.LastDeadline && reading.Deadline > monster.LastDeadline)
            {
                // Still dead after the last deadline passed, while the deadline moved later, means
                // the respawn roll failed. Example: last deadline 500, now 505, new deadline 800.
                monster.RollFailed = true;
            }
            // A deadline that moves earlier starts a fresh wait and clears the flag.
            if (reading.Deadline < monster.LastDeadline)
                monster.RollFailed = false;
            // WasAlive stays true until the monster is actually seen dead, so a hidden tick does
            // not lose it.
            monster.WasAlive = reading.Alive || (monster.WasAlive && !dead);
            monster.WasDead = dead;
            monster.LastDeadline = reading.Deadline;
        }

        private TrackedState ResolveClient(TrackedMonster monster, double now)
        {
            var reading = default(ClientReading);
            var placed = monster.Placed;
            if (placed == null)
            {
                // Without a placed object nothing is remembered, and a server state wins over the
                // local guess.
                ReadLive(monster.Live, out reading.Spawned, out reading.Alive, out reading.Engaged);
                return _shared.TryGetValue(monster.Key, out var sent)
                    ? sent
                    : SpawnResolver.Client(monster.Rules, reading, null, now);
            }
            // A placed object counts as spawned only while it is active and holds a network id;
            // alive and engaged are read only then and otherwise stay false.
            reading.Spawned = placed.gameObject.activeInHierarchy && placed.netId != 0;
            if (reading.Spawned)
            {
                reading.Alive = placed.state != "DEAD" && placed.health.current > 0;
                reading.Engaged = placed.aggroList.Count > 0;
            }

            // Observations are recorded even when a server state exists, so memory is current
            // whenever a shared state is missing.
            if (_memory.Observe(monster.Key, monster.Rules, reading, now))
                _memoryChanged = true;

            return _shared.TryGetValue(monster.Key, out var exact)
                ? exact
                : SpawnResolver.Client(monster.Rules, reading, _memory.Find(monster.Key), now);
        }

        private static void ReadLive(Il2Cpp.Monster live, out bool present, out bool alive, out bool engaged)
        {
            // Each flag implies the one before it: engaged only if alive, and alive only if
            // present.
            present = live != null && live.gameObject.activeInHierarchy;
            alive = present && live.state != "DEAD" && live.health.current > 0;
            engaged = alive && live.aggroList.Count > 0;
        }

        private static void CountGuards(Il2Cpp.Monster[] guards, out int alive, out int total)
        {
            // Null entries count toward the total but never as alive; the array itself must not be
            // null.
            total = guards.Length;
            alive = 0;
            foreach (var guard in guards)
            {
                if (guard != null && guard.state != "DEAD")
                    alive++;
            }
        }

        private void ScanClones()
        {
            // Clone links are cleared first, so a clone that is gone is not kept between scans.
            foreach (var monster in _monsters)
            {
                if (monster.Placed == null)
                    monster.Live = null;
            }
            foreach (var found in UnityEngine.Object.FindObjectsOfType(Il2CppType.Of<Il2Cpp.Monster>()))
            {
                var monster = found.TryCast<Il2Cpp.Monster>();
                if (monster == null)
                    continue;
                var tracked = Find(Catalogue.KeyOf(monster));
                if (tracked == null || tracked.Placed != null)
                    continue;
                // The first clone found is kept unless a later one has health, so a living clone
                // replaces a dead one; among living clones the last one found wins.
                if (tracked.Live == null || monster.health.current > 0)
                    tracked.Live = monster;
            }
        }

        private static double SavedDeadline(string key) =>
            Il2Cpp.GameManager.BossesRespawnDictionary.TryGetValue(key, out var deadline) ? deadline : 0;

        private static string WorldKey()
        {
            // Any process not running the server keys its world by the network address it uses.
            if (!Il2CppMirror.NetworkServer.active)
                return "server " + Il2CppMirror.NetworkManager.singleton.networkAddress;
            return HostWorld;
        }

        private static string MemoryPath(string world)
        {
            var name = new System.Text.StringBuilder(world.Length);
            // Characters other than letters, digits, '-' and '.' become '_', so "server a:b" is
            // stored as server_a_b.tsv under the user data folder.
            foreach (var character in world)
                name.Append(System.Char.IsLetterOrDigit(character) || character == '-' || character == '.'
                    ? character : '_');
            return Path.Combine(MelonEnvironment.UserDataDirectory, "PocketCompendium", "Worlds", name + ".tsv");
        }

        private static WorldMemory Load(string world)
        {
            var path = MemoryPath(world);
            try
            {
                // A missing file gives an empty memory; only read and permission errors are
                // caught, and they also give an empty memory.
                return File.Exists(path) ? WorldMemory.Parse(File.ReadAllText(path)) : new WorldMemory();
            }
            catch (System.Exception error) when (error is IOException or System.UnauthorizedAccessException)
            {
                Log.Warning($"Respawn tracking could not read {path}: {error.Message}");
                return new WorldMemory();
            }
        }

        private void Save()
        {
            // Hosts have no memory, so nothing is written.
            if (_memory == null)
                return;
            var path = MemoryPath(_world);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, _memory.Serialize());
                // Cleared only after the write succeeds, so a failed save is retried at the next
                // save time.
                _memoryChanged = false;
            }
            catch (System.Exception error) when (error is IOException or System.UnauthorizedAccessException)
            {
                Log.Warning($"Respawn tracking could not save {path}: {error.Message}");
            }
        }
    }
}
