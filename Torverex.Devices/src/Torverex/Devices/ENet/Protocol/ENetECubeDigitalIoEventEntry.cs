/*
 * Packed 16-byte digital IO change: time stamp, slot number, slot data and mask, all uints.
 */
using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct ENetECubeDigitalIoEventEntry
  {
    public uint      TimeStamp;
    public uint      SlotNumber;
    public uint      SlotData;
    public uint      Mask;
  }
}
