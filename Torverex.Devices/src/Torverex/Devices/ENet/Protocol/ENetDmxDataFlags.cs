/*
 * Combinable ushort DMX data flags; Standard is zero, with no bits set.
 */
using System;

namespace Torverex.Devices.ENet.Protocol
{
  [Flags]
  internal enum ENetDmxDataFlags : ushort
  {
    Standard              = 0x00,
    WaitForSync           = 0x01,
    Complete              = 0x02
  };
}
