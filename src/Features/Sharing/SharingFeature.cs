using System.Text;
using Il2Cpp;
using Il2CppMirror;
using Il2CppMirror.RemoteCalls;
using Il2CppSystem.Reflection;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Attributes;
using PocketCompendium.Core;
using PocketCompendium.Core.Features;
using PocketCompendium.Core.Tracking;
using PocketCompendium.Core.Ui;
using UnityEngine;

namespace PocketCompendium.Features.Sharing;

/// <summary>
/// Shares boss states between clients that both run Pocket Compendium.
///
/// The transport rides the game's own network calls: an RPC and a command are registered on
/// <see cref="PlayerChat"/> under names the game never uses. A client without the mod has no delegate
/// for their hashes, so what it is sent is dropped.
///
/// The host greets every other player on the game's roster. A client with the mod answers the
/// greeting with a subscription, and the host then sends it the whole view at once, and afterwards
/// what changed. A client applies what it received to its tracker as shared states.
/// </summary>
public sealed class SharingFeature : Feature
{
    /// <summary>
    /// These names are hashed into the ids both ends use, so every build that is to talk must keep
    /// them byte for byte.
    /// </summary>
    private const string RpcName = "System.Void PlayerChat::PocketCompendiumRpc(System.String)";
    private const string CommandName = "System.Void PlayerChat::PocketCompendiumCmd(System.String)";
    /// <summary>
    /// The roster is read once a second rather than every frame.
    /// </summary>
    private const float RosterSeconds = 1f;

    /// <summary>
    /// Held statically so the delegates handed to the game stay referenced as long as their
    /// registration does.
    /// </summary>
    private static RemoteCallDelegate? _rpc;
    private static RemoteCallDelegate? _command;
    private static ushort _rpcHash;
    private static ushort _commandHash;
    /// <summary>
    /// Registration is process wide and never undone, so enabling the feature again skips it.
    /// </summary>
    private static bool _registered;
    /// <summary>
    /// The static receive handlers reach the running feature through this.
    /// </summary>
    private static SharingFeature? _instance;

    private float _nextRoster;

    // Client side: whether the host has greeted this session. A subscription is sent once the host's
    // greeting has arrived and the local player exists.
    private bool _greeted;
    private bool _subscribePending;

    // Host side: the clients, by connection, and which of them subscribed. A player is evicted once
    // the game's own roster stops listing it.
    private readonly Dictionary<int, Player> _clients = new();
    private readonly HashSet<int> _subscribed = new();

    // What the host has last sent, so only what changed is sent again; reset with each tracker session.
    private readonly Dictionary<string, TrackedState> _sent = new(StringComparer.Ordinal);
    private readonly List<KeyValuePair<string, TrackedState>> _outgoing = new();
    private readonly HashSet<int> _present = new();
    private readonly List<int> _gone = new();
    private int _hostSession = -1;
    private int _sentVersion = -1;

    // Client side: the reported states, and the tracker session they were applied at.
    private readonly Dictionary<string, TrackedState> _received = new(StringComparer.Ordinal);
    private int _appliedSession = -1;

    private bool _receivedChanged;
    /// <summary>
    /// Never reset by ResetClient, so the version warning appears at most once per run.
    /// </summary>
    private bool _reportedVersion;

    public SharingFeature()
        : base("Sharing", "Sharing", "Shares exact boss times with players in your world who also use Pocket\u00A0Compendium.")
    { }

    public override Sprite Icon => Icons.Users;

    public override bool UsesTracker => true;

    protected internal override void Enable()
    {
        _instance = this;
        if (!Register())
        {
            // The hashes are already taken, so the feature cannot work here and says so.
            throw new InvalidOperationException($"Its calls collide with calls the game or another mod registered, hashes {_rpcHash} and {_commandHash}.");
        }
    }

    protected internal override void Disable()
    {
        ResetHost();
        ResetClient();
    }

    protected internal override void Update()
    {
        // A host is also a client. Checking the server first keeps it from treating itself as one.
        if (NetworkServer.active)
        {
            HostUpdate();
            return;
        }

        if (!NetworkClient.isConnected)
        {
            // Back at the menu, or between worlds during a load: what was received is dropped.
            if (_greeted)
            {
                ResetClient();
            }

            return;
        }

        // Sending a command goes through the local player's chat, so the subscription waits until
        // that player exists.
        if (_subscribePending && Player.localPlayer != null)
        {
            _subscribePending = false;
            SendToHost(SharingProtocol.Subscribe());
        }

        Tracker? tracker = Tracker.Current;
        if (tracker is null || !tracker.Ready || tracker.Failed)
        {
            return;
        }

        // Applied again when the tracker session changes, even with nothing new received, or when
        // something new arrived.
        if (_received.Count > 0 && (_appliedSession != tracker.Session || _receivedChanged))
        {
            tracker.ApplyShared(_received);
            _appliedSession = tracker.Session;
            _receivedChanged = false;
        }
    }

    /// <summary>
    /// Registers both calls, unless either hash already has a delegate.
    /// </summary>
    private static bool Register()
    {
        if (_registered)
        {
            return true;
        }

        // Mirror addresses calls by a 16-bit hash of the name, so only the low 16 bits are kept
        // and two names can collide.
        _rpcHash = (ushort)(RpcName.GetStableHashCode() & 0xFFFF);
        _commandHash = (ushort)(CommandName.GetStableHashCode() & 0xFFFF);
        if (RemoteProcedureCalls.GetDelegate(_rpcHash) != null || RemoteProcedureCalls.GetDelegate(_commandHash) != null)
        {
            return false;
        }

        _rpc = (Action<NetworkBehaviour, NetworkReader, NetworkConnectionToClient>)OnRpc;
        _command = (Action<NetworkBehaviour, NetworkReader, NetworkConnectionToClient>)OnCommand;
        RemoteProcedureCalls.RegisterRpc(Il2CppType.Of<PlayerChat>(), RpcName, _rpc);
        // The final true requires the sender to have authority over the object the command arrives
        // on.
        RemoteProcedureCalls.RegisterCommand(Il2CppType.Of<PlayerChat>(), CommandName, _command, true);
        _registered = true;
        return true;
    }

    private static void OnRpc(NetworkBehaviour? behaviour, NetworkReader reader, NetworkConnectionToClient? sender)
    {
        SharingFeature? feature = _instance;
        try
        {
            string message = reader.ReadString();
            // On a host the RPC is ignored, because the host shares from its own tracker and never
            // takes shared states.
            if (feature is not null && feature.Running && !NetworkServer.active)
            {
                feature.ReceiveOnClient(message);
            }
        }
        catch (Exception exception)
        {
            // A surprise is reported and the feature turned off, rather than thrown back through the
            // game's receive path.
            feature?.Fail(exception);
        }
    }

    private static void OnCommand(NetworkBehaviour? behaviour, NetworkReader reader, NetworkConnectionToClient? sender)
    {
        SharingFeature? feature = _instance;
        try
        {
            string message = reader.ReadString();
            // A command with no sending connection cannot be matched to a roster entry, so it is
            // dropped.
            if (feature is not null && feature.Running && NetworkServer.active && sender is not null)
            {
                feature.ReceiveOnHost(message, sender.connectionId);
            }
        }
        catch (Exception exception)
        {
            feature?.Fail(exception);
        }
    }

    /// <summary>
    /// Keeps the roster and sends each subscribed client what changed in the host's own tracker.
    /// </summary>
    private void HostUpdate()
    {
        Tracker? tracker = Tracker.Current;
        if (tracker is null || !tracker.Ready || tracker.Failed)
        {
            return;
        }

        if (tracker.Session != _hostSession)
        {
            // A new server and tracker: every client gets the whole view again on the next change, and
            // the roster is read from scratch.
            ResetHost();
            _hostSession = tracker.Session;
        }

        // Unscaled time keeps the roster ticking while the game's time scale is changed.
        float now = Time.unscaledTime;
        if (now >= _nextRoster)
        {
            _nextRoster = now + RosterSeconds;
            UpdateRoster();
        }

        // Nothing is compared until the tracker reports a new version.
        if (tracker.Version == _sentVersion)
        {
            return;
        }

        _sentVersion = tracker.Version;

        // The next change is compared against what was last sent.
        _outgoing.Clear();
        foreach (TrackedMonster monster in tracker.Monsters)
        {
            // _sent is one record for all clients. A client that subscribes later gets the full
            // view from ReceiveOnHost, not from here.
            if (_sent.TryGetValue(monster.Key, out TrackedState previous) && SharingProtocol.Same(previous, monster.State))
            {
                continue;
            }

            _sent[monster.Key] = monster.State;
            _outgoing.Add(new KeyValuePair<string, TrackedState>(monster.Key, monster.State));
        }

        if (_outgoing.Count == 0)
        {
            return;
        }

        // A message that would say nothing is not sent at all.
        foreach (int connection in _subscribed)
        {
            if (_clients.TryGetValue(connection, out Player? player))
            {
                SendStates(player, _outgoing);
            }
        }
    }

    /// <summary>
    /// The game's roster is the presence signal: every other player the server lists is greeted once,
    /// and those it no longer lists are dropped.
    /// </summary>
    private void UpdateRoster()
    {
        _present.Clear();

        Player? local = Player.localPlayer;
        foreach (Player? player in Player.onlinePlayers.Values)
        {
            // The host's own player and players with no client connection are neither greeted nor
            // tracked.
            if (player == null || player == local || player.connectionToClient is null)
            {
                continue;
            }

            int connection = player.connectionToClient.connectionId;
            _present.Add(connection);

            if (!_clients.ContainsKey(connection))
            {
                // A client is greeted on arrival: whether it runs the mod is its answer to this.
                _clients[connection] = player;
                SendToClient(player, SharingProtocol.Hello());
            }
        }

        _gone.Clear();
        foreach (int connection in _clients.Keys)
        {
            if (!_present.Contains(connection))
            {
                _gone.Add(connection);
            }
        }

        foreach (int connection in _gone)
        {
            // Eviction also drops the subscription, so a connection id that is reused must
            // subscribe again.
            _clients.Remove(connection);
            _subscribed.Remove(connection);
        }
    }

    private void ReceiveOnHost(string message, int connection)
    {
        if (SharingProtocol.Kind(message, out int version) != MessageKind.Subscribe || version != SharingProtocol.Version)
        {
            // A message of another kind or protocol version is ignored.
            return;
        }

        // HashSet.Add returns false for a connection that is already subscribed.
        if (!_clients.TryGetValue(connection, out Player? player) || !_subscribed.Add(connection))
        {
            // A subscription from a connection the roster does not know, or a repeated one, is ignored.
            return;
        }

        Tracker? tracker = Tracker.Current;
        if (tracker is null || !tracker.Ready || tracker.Failed)
        {
            return;
        }

        // Subscribing is asking to hear, so the whole view follows it now rather than at the next change.
        List<KeyValuePair<string, TrackedState>> view = new(tracker.Monsters.Count);
        foreach (TrackedMonster monster in tracker.Monsters)
        {
            view.Add(new KeyValuePair<string, TrackedState>(monster.Key, monster.State));
        }

        SendStates(player, view);
    }

    /// <summary>
    /// Reads what the host shared. <see cref="SharingProtocol.ReadStates"/> drops malformed entries.
    /// </summary>
    private void ReceiveOnClient(string message)
    {
        MessageKind kind = SharingProtocol.Kind(message, out int version);

        if (kind == MessageKind.Unknown)
        {
            return;
        }

        if (version != SharingProtocol.Version)
        {
            if (!_reportedVersion)
            {
                Log.Warning($"The host shares with protocol version {version}, and this Pocket Compendium reads version {SharingProtocol.Version}. Times stay this client's own estimates.");
            }

            // Reported once, and ignored: a newer host's message is not half read.
            _reportedVersion = true;
            return;
        }

        switch (kind)
        {
            case MessageKind.Hello:
                // A fresh connection greets again, and everything from the previous one is dropped.
                ResetClient();
                _greeted = true;
                _subscribePending = true;
                break;

            case MessageKind.State:
                if (_greeted)
                {
                    // Entries are merged by key and overwrite older ones. Keys are only removed by
                    // ResetClient.
                    SharingProtocol.ReadStates(message, _received);
                    _receivedChanged = true;
                }

                // A state arriving with no greeting is not kept.
                break;
        }
    }

    /// <summary>Writes <paramref name="states"/> into messages of at most <see cref="SharingProtocol.EntriesPerMessage"/> entries.</summary>
    private static void SendStates(Player player, IReadOnlyList<KeyValuePair<string, TrackedState>> states)
    {
        // For example, 150 states are sent as three messages of 64, 64 and 22 entries.
        for (int start = 0; start < states.Count; start += SharingProtocol.EntriesPerMessage)
        {
            SendToClient(player, SharingProtocol.State(states, start, SharingProtocol.EntriesPerMessage));
        }
    }

    private static void SendToClient(Player player, string message)
    {
        NetworkWriterPooled writer = NetworkWriterPool.Get();
        try
        {
            writer.WriteString(message);
            // Channel 0 is Mirror's reliable channel.
            player.chat.SendTargetRPCInternal(player.connectionToClient!, RpcName, _rpcHash, writer, 0);
        }
        finally
        {
            NetworkWriterPool.Return(writer);
        }
    }

    private static void SendToHost(string message)
    {
        NetworkWriterPooled writer = NetworkWriterPool.Get();
        try
        {
            writer.WriteString(message);
            // Callers must make sure the local player exists. Update checks for it before
            // subscribing.
            Player player = Player.localPlayer;
            player.chat.SendCommandInternal(CommandName, _commandHash, writer, 0, true);
        }
        finally
        {
            NetworkWriterPool.Return(writer);
        }
    }

    private void ResetHost()
    {
        _clients.Clear();
        _subscribed.Clear();
        _sent.Clear();
        _sentVersion = -1;
        // Zero makes the roster read on the very next host update.
        _nextRoster = 0f;
    }

    private void ResetClient()
    {
        _received.Clear();
        _greeted = false;
        _subscribePending = false;
        _appliedSession = -1;
        _receivedChanged = false;
        // Shared states already applied to the tracker are withdrawn along with the local copy.
        Tracker.Current?.ClearShared();
    }
}

/// <summary>
/// The sharing wire format.
///
/// Fields are tab separated, entries newline separated:
/// <code>
///     hello \t VERSION
///     subscribe \t VERSION
///     state \t VERSION \n  KEY \t STATE \t AT \t OBSERVED_AT \t GUARDS_LEFT \t GUARDS_TOTAL \t FLAGS
///                          Estimate=1 RollFailed=2 WaitsForEntry=4
/// </code>
/// A time that is not known is left blank.
/// </summary>
public static class SharingProtocol
{
    /// <summary>What every message of this build is tagged with.</summary>
    public const int Version = 1;

    /// <summary>The most entries one state message carries.</summary>
    public const int EntriesPerMessage = 64;

    /// <summary>
    /// Keys and fields must never contain a tab or a newline, or the reader splits them in the
    /// wrong places.
    /// </summary>
    private const char Field = '\t';
    private const char Entry = '\n';

    /// <summary>Bits of an entry's flags field.</summary>
    private const int EstimateFlag = 1;
    private const int RollFailedFlag = 2;
    private const int WaitsForEntryFlag = 4;

    public static string Hello() => $"hello{Field}{Version}";

    public static string Subscribe() => $"subscribe{Field}{Version}";

    /// <summary>
    /// One state per entry, from <paramref name="start"/> for at most <paramref name="count"/> entries;
    /// see the class comment for the fields.
    /// </summary>
    public static string State(IReadOnlyList<KeyValuePair<string, TrackedState>> states, int start, int count)
    {
        StringBuilder builder = new();
        builder.Append("state").Append(Field).Append(Version);

        for (int index = start; index < start + count && index < states.Count; index++)
        {
            TrackedState state = states[index].Value;
            // For example, Estimate plus WaitsForEntry writes 1 | 4 = 5.
            int flags = (state.Estimate ? EstimateFlag : 0) | (state.LastRollFailed ? RollFailedFlag : 0) | (state.WaitsForEntry ? WaitsForEntryFlag : 0);
            builder.Append(Entry)
                .Append(states[index].Key).Append(Field)
                .Append((int)state.State).Append(Field)
                .Append(Time(state.At)).Append(Field)
                .Append(Time(state.ObservedAt)).Append(Field)
                .Append(state.GuardsLeft).Append(Field)
                .Append(state.GuardsTotal).Append(Field)
                .Append(flags);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Classifies <paramref name="message"/>, and reports its version. A message with no recognisable
    /// kind tag or version is <see cref="MessageKind.Unknown"/>.
    /// </summary>
    public static MessageKind Kind(string message, out int version)
    {
        // On every failure the version reads 0.
        version = 0;
        if (string.IsNullOrEmpty(message))
        {
            return MessageKind.Unknown;
        }

        int end = message.IndexOf(Entry);
        // Only the header line is read, up to the first newline.
        string[] fields = (end < 0 ? message : message[..end]).Split(Field);
        if (fields.Length < 2 || !int.TryParse(fields[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out version))
        {
            return MessageKind.Unknown;
        }

        return fields[0] switch
        {
            "hello" => MessageKind.Hello,
            "subscribe" => MessageKind.Subscribe,
            "state" => MessageKind.State,
            _ => MessageKind.Unknown,
        };
    }

    /// <summary>
    /// Adds every entry <paramref name="message"/> carries to <paramref name="states"/>.
    ///
    /// Entries whose state is not a defined one, or whose fields are malformed, are dropped rather
    /// than guessed at.
    /// </summary>
    public static void ReadStates(string message, Dictionary<string, TrackedState> states)
    {
        string[] entries = message.Split(Entry);

        // The first entry is the header the caller already classified with.
        for (int index = 1; index < entries.Length; index++)
        {
            string[] fields = entries[index].Split(Field);
            // Exactly seven fields, and a non-empty key, are required. Blank times are allowed and
            // read as null.
            if (fields.Length != 7 || fields[0].Length == 0 ||
                !int.TryParse(fields[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int value) ||
                !Enum.IsDefined(typeof(SpawnState), value) ||
                !int.TryParse(fields[4], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int guardsLeft) ||
                !int.TryParse(fields[5], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int guardsTotal) ||
                !int.TryParse(fields[6], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int flags))
            {
                continue;
            }

            states[fields[0]] = new TrackedState
            {
                State = (SpawnState)value,
                At = Time(fields[2]),
                ObservedAt = Time(fields[3]),
                GuardsLeft = guardsLeft,
                GuardsTotal = guardsTotal,
                Estimate = (flags & EstimateFlag) != 0,
                LastRollFailed = (flags & RollFailedFlag) != 0,
                WaitsForEntry = (flags & WaitsForEntryFlag) != 0,
                Source = StateSource.Shared,
            };
        }
    }

    /// <summary>
    /// Whether two states would be sent alike, compared field by field; times are compared as they
    /// are written.
    /// </summary>
    public static bool Same(in TrackedState first, in TrackedState second) =>
        first.State == second.State &&
        first.Estimate == second.Estimate &&
        first.LastRollFailed == second.LastRollFailed &&
        first.WaitsForEntry == second.WaitsForEntry &&
        first.GuardsLeft == second.GuardsLeft &&
        first.GuardsTotal == second.GuardsTotal &&
        Time(first.At) == Time(second.At) &&
        Time(first.ObservedAt) == Time(second.ObservedAt);

    /// <summary>
    /// One decimal in the invariant culture, so 12.345 becomes "12.3" whatever the local decimal
    /// separator. Null becomes blank.
    /// </summary>
    private static string Time(double? value) =>
        value?.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) ?? "";

    /// <summary>
    /// Blank or unparsable text reads as an unknown time. Because Same compares the written text,
    /// 12.34 and 12.31 count as equal and are not sent again.
    /// </summary>
    private static double? Time(string field) =>
        double.TryParse(field, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value) ? value : null;
}
