/*
 * Uint reply codes for loose connects; zero is Ok, all others are errors.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum ENetConnectLooseReplyType : uint
  {
    Ok = 0,
    Error,
    ErrorTypeNotSupported,
    ErrorNoDmxConnection
  };
}
