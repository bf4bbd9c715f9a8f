/*
 * Ushort event device classes, numbered upward from KeyPressed at one.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum ENetEventDeviceClass : ushort
  {
    KeyPressed = 1,
    KeyReleased,
    LedState,
    LedFunc,
    Jogstate,
    Ir,
    Cmd,
    Resp
  }
}
