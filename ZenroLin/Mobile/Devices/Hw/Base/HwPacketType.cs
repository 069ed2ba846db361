/*
 * Packet type codes that are read from the two-byte type field of each frame header.
 */
namespace ZenroLin.Mobile.Devices.Hw.Base
{
    using System;

    public enum HwPacketType : ushort
    {
        Unknown = 1,

        ProcessId = 2,

        Action = 3,
    }
}
