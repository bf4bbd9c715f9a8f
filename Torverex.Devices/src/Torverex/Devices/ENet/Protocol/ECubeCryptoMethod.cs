/*
 * Byte-sized crypto method codes, where zero means no method.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum ECubeCryptoMethod : byte
  {
    None = 0,
    SoltaRix = 1,
  }
}
