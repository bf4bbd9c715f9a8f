/*
 * Byte states of a picture info response; zero means None.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum ENetECubePictInfoResponseState : byte
  {
    None = 0,
    Ok,
    Empty,
    Invalid
  }
}
