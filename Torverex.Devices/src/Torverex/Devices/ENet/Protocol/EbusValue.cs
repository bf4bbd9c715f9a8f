using System.Runtime.InteropServices;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
  /// <summary>
  /// A network variable of an EBus station as the EBus control message carries it.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct EbusValue
  {
    public byte      Timeslot;
    public EBusPnv   Pnv;
    public uint      Data;
  }
}
