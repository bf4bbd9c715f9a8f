/*
 * Packed wire layouts for analog IO changes. A value holds slot, port and reading (12 bytes), an
 * entry prefixes it with a uint time stamp (16 bytes), and an event message holds a count and an
 * array of entries.
 */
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

namespace Torverex.Devices.ENet.Protocol
{
  /// <summary>
  /// Changes of analog values of an ECube controller, each with the controller's time stamp.
  /// </summary>
  internal sealed class ENetECubeAnalogIoEvent : ENetECube<MessageLayer3ECubeAnalogIo>
  {
    public uint EventCount;
    public ENetECubeAnalogIoEventEntry[] Events;

    /// <summary>
    /// Fixes the message type by passing AnalogIo and Event to the base.
    /// </summary>
    public ENetECubeAnalogIoEvent()
      : base(MessageLayer2ECube.Analogio, MessageLayer3ECubeAnalogIo.Event)
    {
    }
  }
}
