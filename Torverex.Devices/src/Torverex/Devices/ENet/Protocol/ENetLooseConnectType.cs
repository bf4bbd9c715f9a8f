/*
 * Uint loose connect types: None at zero, or Rdm.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum ENetLooseConnectType : uint
  {
    None = 0,
    Rdm
  };
}
