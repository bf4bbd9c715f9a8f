using Torverex.Devices.Rdm.Structs;
namespace Torverex.Devices.ENet.Protocol
{
  /// <summary>
  /// Two-byte layer 2 DMX code; the values 1 to 5 must stay fixed.
  /// </summary>
  internal enum MessageLayer2Dmx : ushort
  {
    None = 0,
    Dmx = 1,
    RdmResponse = 2,
    DmxSync = 3,
    DmxIn = 4,  // from dimmer or optical input 
    Epix = 5
  }
}
