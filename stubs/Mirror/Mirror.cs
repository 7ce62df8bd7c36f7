// Stand-in for Mirror (Il2CppMirror): the server and client flags, the network manager, network behaviours,
// and the reader and writer with Mirror's string encoding (a 16-bit length plus one, 0 for null, then UTF-8).
using System;
using System.Collections.Generic;
using System.Text;

namespace Il2CppMirror
{
    public static class NetworkServer
    {
        public static bool active { get; set; }
    }

    public static class NetworkClient
    {
        public static bool active { get; set; }
        public static bool isConnected => Link.Connected;
    }

    /// <summary>The local clock, in seconds; the game's server time is read against it.</summary>
    public static class NetworkTime
    {
        public static double localTime => UnityEngine.Time.unscaledTime;
    }

    public class NetworkConnection
    {
        public int connectionId { get; internal set; }
    }

    public class NetworkConnectionToClient : NetworkConnection { }

    public class NetworkBehaviour : UnityEngine.MonoBehaviour
    {
        public uint netId { get; set; }
        public NetworkConnectionToClient connectionToClient { get; set; }

        /// <summary>The server calls a target RPC on this behaviour's twin on one client.</summary>
        public void SendTargetRPCInternal(NetworkConnection conn, string functionFullName, int functionHashCode,
            NetworkWriter writer, int channelId) =>
            Link.Send(conn.connectionId, functionHashCode, writer.ToArray());

        /// <summary>The client calls a command on this behaviour's twin on the server.</summary>
        public void SendCommandInternal(string functionFullName, int functionHashCode, NetworkWriter writer, int channelId,
            bool requiresAuthority) =>
            Link.Send(0, functionHashCode, writer.ToArray());
    }

    /// <summary>Each frame, the manager takes in what arrived over the link.</summary>
    public class NetworkManager : UnityEngine.MonoBehaviour
    {
        public static NetworkManager singleton { get; private set; }
        public string networkAddress { get; set; } = "localhost";
        internal override void Awake() => singleton = this;
        private void Update() => Link.Receive();
    }

    public class NetworkWriter
    {
        private readonly List<byte> _bytes = new();
        internal void Write(byte[] bytes) => _bytes.AddRange(bytes);
        public byte[] ToArray() => _bytes.ToArray();
    }

    public class NetworkWriterPooled : NetworkWriter { }

    public static class NetworkWriterPool
    {
        public static NetworkWriterPooled Get() => new();
        public static void Return(NetworkWriterPooled writer) { }
    }

    public static class Extensions
    {
        /// <summary>A hash of the text that is the same in every run (FNV-1a over its characters).</summary>
        public static int GetStableHashCode(this string text)
        {
            unchecked
            {
                var hash = 2166136261u;
                foreach (var c in text) hash = (hash ^ c) * 16777619u;
                return (int)hash;
            }
        }
    }

    public class NetworkReader
    {
        private readonly byte[] _bytes;
        public NetworkReader(byte[] bytes) => _bytes = bytes;
        public int Position { get; set; }
        public string ReadString() => NetworkReaderExtensions.ReadString(this);

        internal byte[] Read(int count)
        {
            if (Position + count > _bytes.Length) throw new System.IO.EndOfStreamException("ReadBytes out of range");
            var read = _bytes[Position..(Position + count)];
            Position += count;
            return read;
        }
    }

    public static class NetworkWriterExtensions
    {
        public static void WriteString(this NetworkWriter writer, string value)
        {
            if (value == null) { writer.Write(BitConverter.GetBytes((ushort)0)); return; }
            var bytes = Encoding.UTF8.GetBytes(value);
            writer.Write(BitConverter.GetBytes((ushort)(bytes.Length + 1)));
            writer.Write(bytes);
        }
    }

    public static class NetworkReaderExtensions
    {
        public static string ReadString(this NetworkReader reader)
        {
            var size = BitConverter.ToUInt16(reader.Read(2));
            return size == 0 ? null : Encoding.UTF8.GetString(reader.Read(size - 1));
        }
    }
}
