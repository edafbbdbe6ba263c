using UnityEngine.Networking;

namespace Unity
{
    /// <summary>
    /// Array serializers for the command and RPC arguments of SoraBehaviour: the length, then each
    /// element, read back in the same order.
    /// </summary>
    internal static class GeneratedNetworkCode
    {
        public static void _WriteArrayString_None(NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.Write((ushort)0);
                return;
            }
            writer.Write((ushort)value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }

        public static string[] _ReadArrayString_None(NetworkReader reader)
        {
            string[] value = new string[reader.ReadUInt16()];
            for (int i = 0; i < value.Length; i++)
            {
                value[i] = reader.ReadString();
            }
            return value;
        }

        public static void _WriteArraySingle_None(NetworkWriter writer, float[] value)
        {
            if (value == null)
            {
                writer.Write((ushort)0);
                return;
            }
            writer.Write((ushort)value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }

        public static float[] _ReadArraySingle_None(NetworkReader reader)
        {
            float[] value = new float[reader.ReadUInt16()];
            for (int i = 0; i < value.Length; i++)
            {
                value[i] = reader.ReadSingle();
            }
            return value;
        }
    }
}
