/*
 * Constants, enums and packed classes for marshaling KissBox IO blocks. An info block describes
 * its slots, each with a module type, two option bytes and channel values. A set block carries
 * per-channel values, each paired with a command flag.
 */
using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
  internal static class KissBoxTypes
  {
    /// <summary>
    /// Every array below is marshaled at these fixed sizes, eight slots and nine channels, whatever
    /// SlotCount says.
    /// </summary>
    public const int MaxSlots = 8;
    public const int MaxChannels = 9;

    public enum KissIoType
    {
      None = 0,
      Input = 1,
      Output = 2
    }

    public enum KissValueType
    {
      None = 0,
      DigitaL = 1,
      Analog = 2
    }

    /// <summary>
    /// Ushort module codes, from Empty at zero up to 0x000D.
    /// </summary>
    public enum KissSlotType : ushort
    {
      Empty = 0x0000,
      Di8Dc = 0x0001,
      Do4Pr = 0x0002,
      Di4Ac = 0x0003,
      Ai8Ad = 0x0004,
      Ai8Ra = 0x0005,
      Ai8Cu = 0x0006,
      Do4Ar = 0x0007,
      Do8Si = 0x0008,
      Do8So = 0x0009,
      Ao4Du = 0x000A,
      Ao4Db = 0x000B,
      Ao4Cu = 0x000C,
      Ao8Da = 0x000D,
    }

    public enum KissSetCommand : ushort
    {
      None = 0x0000,
      Valid = 0x0001
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal sealed class KissSlotInfo
    {
      public KissSlotType Type;

      public byte Option1;
      public byte Option2;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxChannels)]
      public ushort[] Values; //Array of max 9 channels
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal sealed class KissBoxInfo
    {
      public uint NullString;

      /// <summary>
      /// One byte wide here, while KissBoxSet.SizeOfThis is a ushort.
      /// </summary>
      public byte SizeOfThis;
      public uint IpConnectedTo;
      public uint IpKeyEvents;
      public ushort EventLockTime;
      public byte SlotCount;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxSlots)]
      public KissSlotInfo[] Slots;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal sealed class KissValueSet
    {
      /// <summary>
      /// Each entry pairs a ushort command flag with a ushort value, four bytes in all.
      /// </summary>
      public KissSetCommand Flags;
      public ushort Value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal sealed class KissSlotSet
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxChannels)]
      public KissValueSet[] Values;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal sealed class KissBoxSet
    {
      public ushort SizeOfThis;
      public byte SlotCount;

      [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxSlots)]
      public KissSlotSet[] Values;
    }
  }
}
