using System;
using UnityEngine.Networking;

namespace Unity
{
    /// <summary>
    /// Array serializers for the command and RPC arguments of SoraBehaviour: the length, then each
    /// element, read back in the same order.
    /// </summary>
    internal static class GeneratedNetworkCode
    {
        public static void _WriteArrayString_None(NetworkWriter writer, string[] value) => WriteArray(writer, value, writer.Write);

        public static string[] _ReadArrayString_None(NetworkReader reader) => ReadArray(reader, reader.ReadString);

        public static void _WriteArraySingle_None(NetworkWriter writer, float[] value) => WriteArray(writer, value, writer.Write);

        public static float[] _ReadArraySingle_None(NetworkReader reader) => ReadArray(reader, reader.ReadSingle);

        private static void WriteArray<T>(NetworkWriter writer, T[] value, Action<T> write)
        {
            // A null array goes out as an empty one.
            writer.Write((ushort)(value == null ? 0 : value.Length));
            for (int i = 0; value != null && i < value.Length; i++)
            {
                write(value[i]);
            }
        }

        private static T[] ReadArray<T>(NetworkReader reader, Func<T> read)
        {
            T[] value = new T[reader.ReadUInt16()];
            for (int i = 0; i < value.Length; i++)
            {
                value[i] = read();
            }
            return value;
        }
    }
}
