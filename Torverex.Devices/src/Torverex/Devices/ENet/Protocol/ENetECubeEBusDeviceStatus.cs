using System.Runtime.InteropServices;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct ENetECubeEBusDeviceStatus
  {
    public byte                  Timeslot;
    public ulong                 UID;
    public byte                  Type;
    public byte                  Version1;
    public byte                  Version2;
    public byte                  Version3;
    public EBusConnectionState   ConnectionState;
  }
}
