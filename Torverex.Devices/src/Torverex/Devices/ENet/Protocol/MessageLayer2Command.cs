/*
 * Ushort layer-two command codes; BasicWrongByteOrder is Basic's value 1 with its bytes swapped.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum MessageLayer2Command : ushort
  {
    None = 0,
    Basic = 1,
    Request = 2,
    BasicWrongByteOrder = 0x0100
  }
}
