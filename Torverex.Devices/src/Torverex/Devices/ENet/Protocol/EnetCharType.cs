/*
 * Byte code selecting ANSI (zero) or Unicode (one) text.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum ENetCharType : byte
  {
    ANSI = 0x00,
    Unicode = 0x01,
  }
}
