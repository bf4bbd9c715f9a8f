/*
 * Byte codes for connection authentication; zero is the only method.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum ENetConnectionAuthenticateMethod : byte
  {
    SoltaRix = 0,
  }
}
