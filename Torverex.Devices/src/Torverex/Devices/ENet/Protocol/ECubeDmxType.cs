/*
 * Byte-wide DMX payload kinds, stored in DMX packet headers.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum ECubeDmxType : byte
  {
    None = 0,
    Dmx = 1,
    Epix = 2
  };
}
