// Stand-in for the engine's networking layer (UnityEngine.Networking). The game runs as host, so
// server and client are both active; commands and RPCs are serialized for real and handed to the
// local side, which reads the message header and calls the registered handler.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientRpcAttribute : Attribute { }

    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        public NetworkInstanceId(uint value) { Value = value; }
        public uint Value { get; }
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;
        public bool Equals(NetworkInstanceId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId o && Equals(o);
        public override int GetHashCode() => (int)Value;
        public override string ToString() => Value.ToString();
    }

    public class NetworkIdentity : MonoBehaviour
    {
        private static uint nextId = 1;
        /// <summary>Live identities by netId: where commands and RPCs find their object.</summary>
        internal static readonly Dictionary<uint, NetworkIdentity> live = new Dictionary<uint, NetworkIdentity>();

        public bool localPlayerAuthority;
        private uint id;

        /// <summary>
        /// Each identity takes its netId the first time the id is read, from a counter shared by
        /// all identities that starts at 1, so objects are numbered in order of first use. In UNET
        /// the server hands out netId when it spawns the object, and the id reads zero until then.
        /// </summary>
        public NetworkInstanceId netId { get { if (id == 0) id = nextId++; return new NetworkInstanceId(id); } }
        /// <summary>Set by NetworkServer.Spawn.</summary>
        public bool isSpawned { get; internal set; }

        internal static NetworkIdentity Find(NetworkInstanceId netId) =>
            live.TryGetValue(netId.Value, out var identity) && identity ? identity : null;

        private void Awake() => live[netId.Value] = this;
        private void OnDestroy() => live.Remove(netId.Value);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        private const short CommandMessage = 5, RpcMessage = 2;
        private static readonly Dictionary<(Type, int), CmdDelegate> commands = new Dictionary<(Type, int), CmdDelegate>();
        private static readonly Dictionary<(Type, int), CmdDelegate> rpcs = new Dictionary<(Type, int), CmdDelegate>();

        public bool isServer => NetworkServer.active;
        public NetworkInstanceId netId => GetComponentInParent<NetworkIdentity>()?.netId ?? default;

        public static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => commands[(invokeClass, cmdHash)] = func;
        public static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => rpcs[(invokeClass, cmdHash)] = func;

        /// <summary>
        /// The channelId argument is ignored, and the command is delivered at once to the local
        /// side. In UNET the message is sent to the server over that channel.
        /// </summary>
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName) => Deliver(writer, CommandMessage, commands, cmdName);
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName) => Deliver(writer, RpcMessage, rpcs, rpcName);

        /// <summary>The local side: reads the header, finds the object and calls the handler.</summary>
        private static void Deliver(NetworkWriter writer, short expectedType, Dictionary<(Type, int), CmdDelegate> table, string name)
        {
            var reader = new NetworkReader(writer);
            reader.ReadInt16(); // length placeholder
            short messageType = reader.ReadInt16();
            if (messageType != expectedType) { Debug.LogError($"{name}: message type {messageType}, expected {expectedType}"); return; }
            int hash = (int)reader.ReadPackedUInt32();
            var netId = reader.ReadNetworkId();
            var identity = NetworkIdentity.Find(netId);
            if (identity == null) { Debug.LogWarning($"{name}: no live object with netId {netId}"); return; }
            foreach (var behaviour in identity.GetComponents<NetworkBehaviour>())
                for (var t = behaviour.GetType(); t != null; t = t.BaseType)
                    if (table.TryGetValue((t, hash), out var handler)) { handler(behaviour, reader); return; }
            Debug.LogWarning($"{name}: no handler for hash {hash} on {identity.name}");
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }

    public static class NetworkServer
    {
        /// <summary>
        /// Always true in this stub. In UNET it is true only while a server is running.
        /// </summary>
        public static bool active => true;

        /// <summary>
        /// Only marks the identity as spawned. In UNET, Spawn also registers the object with the
        /// server and sends spawn messages to clients.
        /// </summary>
        public static void Spawn(GameObject obj)
        {
            var identity = obj ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity == null) { Debug.LogError($"Spawn: {(obj ? obj.name : "null")} has no NetworkIdentity"); return; }
            identity.isSpawned = true;
        }
    }

    public static class NetworkClient
    {
        /// <summary>
        /// Always true, like NetworkServer.active here. In UNET it is true only while a client is
        /// connected.
        /// </summary>
        public static bool active => true;
    }

    public static class NetworkCRC
    {
        /// <summary>Registered behaviour names and their channel counts.</summary>
        public static readonly Dictionary<string, int> scripts = new Dictionary<string, int>();
        public static void RegisterBehaviour(string name, int channel) => scripts[name] = channel;
    }

    /// <summary>Little-endian writer into a growing buffer.</summary>
    public class NetworkWriter
    {
        private byte[] buffer = new byte[64];
        private int length;

        private void Put(byte b)
        {
            if (length == buffer.Length) Array.Resize(ref buffer, buffer.Length * 2);
            buffer[length++] = b;
        }
        private void PutLE(ulong v, int bytes) { for (int i = 0; i < bytes; i++) Put((byte)(v >> (8 * i))); }

        public void Write(byte value) => Put(value);
        public void Write(bool value) => Put(value ? (byte)1 : (byte)0);
        public void Write(short value) => PutLE((ushort)value, 2);
        public void Write(ushort value) => PutLE(value, 2);
        public void Write(int value) => PutLE((uint)value, 4);
        public void Write(uint value) => PutLE(value, 4);
        public void Write(float value) => Write(BitConverter.ToInt32(BitConverter.GetBytes(value), 0));
        /// <summary>UTF-8 bytes after their count as a ushort; null is written as empty.</summary>
        public void Write(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? "");
            if (bytes.Length > ushort.MaxValue) throw new ArgumentException("string too long to write");
            Write((ushort)bytes.Length);
            foreach (var b in bytes) Put(b);
        }
        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
        /// <summary>Seven bits a byte, low bits first; the high bit says another byte follows.</summary>
        public void WritePackedUInt32(uint value)
        {
            while (value >= 0x80) { Put((byte)(value | 0x80)); value >>= 7; }
            Put((byte)value);
        }
        public byte[] ToArray()
        {
            var copy = new byte[length];
            Array.Copy(buffer, copy, length);
            return copy;
        }
    }

    public class NetworkReader
    {
        private readonly byte[] buffer;
        private int position;

        public NetworkReader(byte[] buffer) { this.buffer = buffer ?? new byte[0]; }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

        private byte Take()
        {
            if (position >= buffer.Length) throw new IndexOutOfRangeException($"NetworkReader: read past the end ({buffer.Length} bytes)");
            return buffer[position++];
        }
        private ulong TakeLE(int bytes) { ulong v = 0; for (int i = 0; i < bytes; i++) v |= (ulong)Take() << (8 * i); return v; }

        public byte ReadByte() => Take();
        public short ReadInt16() => (short)TakeLE(2);
        public ushort ReadUInt16() => (ushort)TakeLE(2);
        public int ReadInt32() => (int)TakeLE(4);
        public float ReadSingle() => BitConverter.ToSingle(BitConverter.GetBytes(ReadInt32()), 0);
        public string ReadString()
        {
            int count = ReadUInt16();
            if (position + count > buffer.Length) throw new IndexOutOfRangeException("NetworkReader: string runs past the end");
            var s = Encoding.UTF8.GetString(buffer, position, count);
            position += count;
            return s;
        }
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = Take();
                if (shift > 28) throw new FormatException("NetworkReader: packed uint32 too long");
                value |= (uint)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return value;
            }
        }
    }
}
