using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct ENetECubeAnalogIoValue
  {
    public uint SlotNumber;
    public uint PortNumber;
    public uint Value;
  }

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct ENetECubeAnalogIoEventEntry
  {
    public uint                 TimeStamp;
    public ENetECubeAnalogIoValue     Value;
  }
}
