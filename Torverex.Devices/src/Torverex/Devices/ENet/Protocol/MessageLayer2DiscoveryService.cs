/*
 * Ushort layer-two discovery codes: Info at one, Command at two.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum MessageLayer2DiscoveryService : ushort
  {
    None = 0,
    Info = 1,
    Command = 2
  }
}
