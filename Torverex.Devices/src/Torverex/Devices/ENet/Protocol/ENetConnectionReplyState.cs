/*
 * Byte reply states for a connection request; zero is Ok.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum ENetConnectionReplyState : byte
  {
    Ok = 0,
    ErrorPassword,
    ErrorDeviceAlreadyUsed,
    ErrorExpired
  }
}
