/*
 * Declares fixed binary layouts and small enumerations for ENet status, channel and
 * network-settings data, plus a timer callback delegate and two internal interfaces. Most structs
 * use sequential layout with Pack = 1, so their marshaled fields sit back to back with no padding.
 * Each enum's underlying type fixes how many bytes it takes. The structs hold data only and have
 * no methods; the static HeaderSize fields are the only shared state.
 */
using System;
using System.Runtime.InteropServices;
using Torverex.Devices.Configuration;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace A
{
    /// <summary>
    /// This struct has no StructLayout attribute, so it uses the C# default of sequential layout
    /// with natural packing. The fields sit at offsets 0, 2 and 4, giving an 8-byte record with no
    /// padding because each field is already aligned.
    /// </summary>
    internal struct ENetWordPairRecord
    {
        public ushort FirstWord;
        public ushort SecondWord;
        public uint Value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ENetStatusHeader
    {
        /// <summary>
        /// This field is static, so all instances share it and it takes no space in the 10-byte
        /// marshaled layout (4 + 1 + 1 + 4). With default packing the same fields would span 12
        /// bytes, because of padding after State.
        /// </summary>
        public static uint HeaderSize;

        public uint Identifier;
        public byte Kind;
        public byte State;
        public uint Length;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ENetCounterBlock
    {
        /// <summary>
        /// Four uints with no padding take 16 bytes, at offsets 0, 4, 8 and 12.
        /// </summary>
        public uint First;
        public uint Second;
        public uint Third;
        public uint Fourth;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ENetStatusRecord
    {
        /// <summary>
        /// This static field is not part of the record layout. With Pack = 1 the fields before
        /// Payload take 4 + 4 + 1 + 4 × 8 + 1 + 2 bytes, so Payload starts at offset 44 and the
        /// longs sit at the unaligned offsets 9, 17, 25 and 33.
        /// </summary>
        public static uint HeaderSize;

        public uint Identifier;
        public uint Length;
        public byte Kind;
        public long FirstValue;
        public long SecondValue;
        public long ThirdValue;
        public long FourthValue;
        public byte Flags;
        public ushort Count;
        public DZA Payload;
        public byte Status;
        public uint Trailer;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ENetWrappedRecord
    {
        /// <summary>
        /// Content starts directly after this 4-byte field, at offset 4.
        /// </summary>
        public uint Identifier;
        public EPA Content;
    }

    /// <summary>
    /// The parameters match a System.Timers elapsed handler, except that the sender is typed as ZTA
    /// rather than object.
    /// </summary>
    internal delegate void ENetTimerElapsedHandler(ZTA sender, System.Timers.ElapsedEventArgs e);

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ENetNetworkSettings
    {
        public ushort Version;
        public byte Mode;
        public byte Option1;
        public byte Option2;
        public byte Option3;
        public byte Option4;
        public byte Option5;

        /// <summary>
        /// SizeConst fixes how many bytes each array takes when marshaled; in managed code these
        /// are ordinary array fields that start null. The marshaled size is 2 + 6 + 3 × 4 + 32 = 52
        /// bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] FirstAddress;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] SecondAddress;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] ThirdAddress;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Label;
    }

    internal enum ENetToggle : byte
    {
        Value0 = 0,
        Value1 = 1
    }

    internal enum ENetPortMode : byte
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3
    }

    internal enum ENetCommandCode : ushort
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Value7 = 7
    }

    /// <summary>
    /// The bits can be combined, so Option1 | Option4 gives 5, a value with no single name.
    /// </summary>
    [Flags]
    internal enum ENetOptionFlags : byte
    {
        None = 0,
        Option1 = 1,
        Option2 = 2,
        Option4 = 4
    }

    internal enum ENetRequestType : ushort
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4
    }

    internal enum ENetResponseType : ushort
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ENetChannelHeader
    {
        /// <summary>
        /// This static field is outside the layout. Payload follows Kind at offset 5, and Length
        /// comes after Payload, so the offset of Length depends on the size of DZA.
        /// </summary>
        public static uint HeaderSize;

        public uint Identifier;
        public byte Kind;
        public DZA Payload;
        public ushort Length;
    }

    /// <summary>
    /// No underlying type is given, so this enum is an int, unlike the byte and ushort enums around
    /// it.
    /// </summary>
    internal enum ENetDirection
    {
        Value0,
        Value1
    }

    internal interface IBusRoleHolder
    {
        BusRole CurrentRole { get; set; }

        /// <summary>
        /// This property is write-only, so callers can set a pending role but can read back only
        /// CurrentRole.
        /// </summary>
        BusRole PendingRole { set; }
    }

    internal enum ENetMessageType : ushort
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Value7 = 7,
        Value8 = 8,
        Value9 = 9
    }

    internal enum ENetLinkState : byte
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3
    }

    internal interface IRdmParameterElement
    {
        RdmParameterId RdmParameterId { get; }

        RdmModelElementId RdmModelElementId { get; }
    }

    internal enum ENetResultCode : uint
    {
        Value0 = 0u,
        Value1 = 1u,
        Value2 = 2u,
        Value3 = 3u
    }

    internal enum ENetQueryType : ushort
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4
    }

    internal enum ENetPriority : byte
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2
    }

    internal enum ENetChannelMode : byte
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3
    }

    internal enum ENetTransferType : ushort
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5
    }

    internal enum ENetAckType : ushort
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2
    }

    /// <summary>
    /// No member has the value 0, so default(ENetParameterType) and any uninitialized field hold a
    /// value that matches no name.
    /// </summary>
    internal enum ENetParameterType : ushort
    {
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Value7 = 7,
        Value8 = 8
    }

    internal enum ENetBooleanCode : uint
    {
        Value0 = 0u,
        Value1 = 1u
    }

    internal enum ENetStage : byte
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4
    }
}
