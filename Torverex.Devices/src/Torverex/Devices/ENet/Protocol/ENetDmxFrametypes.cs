/*
 * Byte DMX frame types; the raw variants sit apart at 0xAA and 0xAB.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum ENetDmxFrametypes : byte
  {
    None = 0,
    Standard = 1,
    Rdm = 2,
    Epix = 3,
    Raw = 0xAA,
    RawEpix = 0xAB
  };
}
