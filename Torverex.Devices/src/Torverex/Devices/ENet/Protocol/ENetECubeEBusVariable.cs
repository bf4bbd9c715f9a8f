using System.Runtime.InteropServices;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct ENetECubeEBusVariable
  {
    public byte      Timeslot;
    public EBusPnv   Pnv;
    public byte      Data1;
    public byte      Data2;
    public byte      Data3;
    public byte      Data4;
  }
}
