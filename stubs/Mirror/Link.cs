// Stand-in for Mirror's transport and remote calls: RPCs and commands registered by a 16-bit hash of their
// name, carried between a host and a client over loopback TCP. Each message is a frame of its length, the
// call's hash and its payload; the receiving side runs the registered delegate each frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Il2Cpp;

namespace Il2CppMirror.RemoteCalls
{
    public sealed class RemoteCallDelegate
    {
        private readonly Action<NetworkBehaviour, NetworkReader, NetworkConnectionToClient> _call;
        private RemoteCallDelegate(Action<NetworkBehaviour, NetworkReader, NetworkConnectionToClient> call) => _call = call;

        public void Invoke(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection) =>
            _call(obj, reader, senderConnection);

        public static implicit operator RemoteCallDelegate(Action<NetworkBehaviour, NetworkReader, NetworkConnectionToClient> call) => new(call);
    }

    public static class RemoteProcedureCalls
    {
        private static readonly Dictionary<ushort, RemoteCallDelegate> Calls = new();

        public static void RegisterRpc(Il2CppSystem.Type invokeClass, string functionFullName, RemoteCallDelegate func) =>
            Calls[Hash(functionFullName)] = func;

        public static void RegisterCommand(Il2CppSystem.Type invokeClass, string functionFullName, RemoteCallDelegate func,
            bool requiresAuthority) =>
            Calls[Hash(functionFullName)] = func;

        public static RemoteCallDelegate GetDelegate(ushort functionHash) => Calls.GetValueOrDefault(functionHash);

        private static ushort Hash(string name) => (ushort)(name.GetStableHashCode() & 0xFFFF);
    }
}

namespace Il2CppMirror
{
    /// <summary>
    /// The host listens on 127.0.0.1 and a port; a client connects there. The host gives each client a
    /// player of its own on the roster while it is connected.
    /// </summary>
    public static class Link
    {
        // A connection's frames; a null frame with its stream marks it arriving, an empty one leaving.
        private static readonly ConcurrentQueue<(int Connection, byte[] Frame, NetworkStream Stream)> Inbox = new();
        private static readonly Dictionary<int, NetworkStream> Streams = new();
        private static TcpListener _listener;
        private static int _lastConnection;
        private static volatile bool _connected;

        internal static bool Connected => _connected;

        /// <summary>Hosts the world: clients may join at 127.0.0.1 on this port.</summary>
        public static void Listen(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = _listener.AcceptTcpClient();
                        var id = Interlocked.Increment(ref _lastConnection);
                        Inbox.Enqueue((id, null, client.GetStream()));
                        Read(id, client.GetStream());
                    }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Joins the world hosted at 127.0.0.1 on this port.</summary>
        public static void Connect(int port)
        {
            var client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            Streams[0] = client.GetStream();
            _connected = true;
            Read(0, client.GetStream());
        }

        /// <summary>Leaves the world, or stops hosting it.</summary>
        public static void Close()
        {
            _listener?.Stop();
            _listener = null;
            foreach (var stream in Streams.Values) stream.Close();
            Streams.Clear();
            _connected = false;
        }

        internal static void Send(int connection, int hash, byte[] payload)
        {
            if (!Streams.TryGetValue(connection, out var stream)) return;
            var frame = new byte[6 + payload.Length];
            BitConverter.GetBytes(2 + payload.Length).CopyTo(frame, 0);
            BitConverter.GetBytes((ushort)hash).CopyTo(frame, 4);
            payload.CopyTo(frame, 6);
            try { stream.Write(frame); }
            catch (IOException) { }
        }

        private static void Read(int connection, NetworkStream stream) => new Thread(() =>
        {
            var reader = new BinaryReader(stream);
            try
            {
                while (true) Inbox.Enqueue((connection, reader.ReadBytes(reader.ReadInt32()), null));
            }
            catch (Exception error) when (error is IOException or ObjectDisposedException) { }
            Inbox.Enqueue((connection, Array.Empty<byte>(), null));
        }) { IsBackground = true }.Start();

        /// <summary>Runs what arrived: players joining and leaving the host's roster, and the calls sent.</summary>
        internal static void Receive()
        {
            while (Inbox.TryDequeue(out var item))
            {
                var (connection, frame, stream) = item;
                if (frame == null) Join(connection, stream);
                else if (frame.Length == 0) Leave(connection);
                else if (BitConverter.ToUInt16(frame, 0) == ClockHash) SetClock(BitConverter.ToDouble(frame, 2));
                else if (RemoteCalls.RemoteProcedureCalls.GetDelegate(BitConverter.ToUInt16(frame, 0)) is { } call)
                {
                    var reader = new NetworkReader(frame[2..]);
                    if (connection == 0) call.Invoke(Player.localPlayer?.chat, reader, null);
                    else if (Player.onlinePlayers.TryGetValue("Player " + connection, out var sender))
                        call.Invoke(sender.chat, reader, sender.connectionToClient);
                }
            }
        }

        // Not a call: the host's clock, which it sends a player as it joins.
        private const ushort ClockHash = 0;

        // The game's manager keeps how far the server's clock is ahead of this one.
        private static void SetClock(double serverTime)
        {
            if (NetworkManager.singleton is NetworkManagerMMO manager)
                manager.offsetNetworkTime = serverTime - NetworkTime.localTime;
        }

        private static void Join(int connection, NetworkStream stream)
        {
            Streams[connection] = stream;
            Send(connection, ClockHash, BitConverter.GetBytes(NetworkTime.localTime));
            var go = new UnityEngine.GameObject("Player " + connection);
            var player = go.AddComponent<Player>();
            player.chat = go.AddComponent<PlayerChat>();
            player.connectionToClient = new NetworkConnectionToClient { connectionId = connection };
            Player.onlinePlayers[go.name] = player;
            Console.WriteLine($"[network] {go.name} joined");
        }

        private static void Leave(int connection)
        {
            if (connection == 0)
            {
                _connected = false;
                Console.WriteLine("[network] the host is gone");
                return;
            }
            Streams.Remove(connection);
            if (Player.onlinePlayers.Remove("Player " + connection, out var player))
                UnityEngine.Object.Destroy(player.gameObject);
            Console.WriteLine($"[network] Player {connection} left");
        }
    }
}
