using System;
using System.Runtime.InteropServices;

namespace MiveRix.Embedded.SignatureUserControl
{
    /// <summary>
    /// Marshals structures by hand into local heap memory: sizes are counted with the Add*
    /// helpers, and fields are pumped one after another through a moving pointer.
    /// </summary>
    internal static class SigCapMemory
    {
        // 2 bytes a character, as on the device (Marshal.SizeOf(char) is 1 under Mono).
        private const int CHAR_SIZE = sizeof(char);

        public static IntPtr AllocHLocal(int size)
        {
            try
            {
                return Marshal.AllocHGlobal(size);
            }
            catch (OutOfMemoryException)
            {
                return IntPtr.Zero;
            }
        }

        public static void FreeHLocal(ref IntPtr ptr)
        {
            if (ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptr);
                ptr = IntPtr.Zero;
            }
        }

        public static void AddAlignInt(ref int size, int count)
        {
            AlignStructSize(ref size);
            size += count * sizeof(int);
        }

        public static void AddAlignString(ref int size, int length)
        {
            size += length * CHAR_SIZE;
        }

        public static void AlignStructSize(ref int size)
        {
            size = (size + sizeof(int) - 1) & ~(sizeof(int) - 1);
        }

        private static IntPtr Advance(IntPtr ptr, int count)
        {
            return new IntPtr(ptr.ToInt64() + count);
        }

        public static void PumpToBuffer(ref IntPtr ptr, int value)
        {
            Marshal.WriteInt32(ptr, value);
            ptr = Advance(ptr, sizeof(int));
        }

        public static void PumpToBuffer(ref IntPtr ptr, byte value)
        {
            Marshal.WriteByte(ptr, value);
            ptr = Advance(ptr, sizeof(byte));
        }

        // Writes length characters: the string cut or padded with nulls, the last always null.
        public static void PumpToBuffer(ref IntPtr ptr, string value, int length)
        {
            for (int i = 0; i < length; i++)
            {
                char c = (value != null && i < value.Length && i < length - 1) ? value[i] : '\0';
                Marshal.WriteInt16(ptr, i * CHAR_SIZE, (short)c);
            }
            ptr = Advance(ptr, length * CHAR_SIZE);
        }

        public static void PumpFromBuffer(ref IntPtr ptr, ref int value)
        {
            value = Marshal.ReadInt32(ptr);
            ptr = Advance(ptr, sizeof(int));
        }

        public static void PumpFromBuffer(ref IntPtr ptr, ref byte value)
        {
            value = Marshal.ReadByte(ptr);
            ptr = Advance(ptr, sizeof(byte));
        }

        // Reads length characters and keeps those before the first null.
        public static void PumpFromBuffer(ref IntPtr ptr, ref string value, int length)
        {
            char[] chars = new char[length];
            int count = 0;
            while (count < length && (chars[count] = (char)Marshal.ReadInt16(ptr, count * CHAR_SIZE)) != '\0')
            {
                count++;
            }
            value = new string(chars, 0, count);
            ptr = Advance(ptr, length * CHAR_SIZE);
        }
    }
}
