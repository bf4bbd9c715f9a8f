/*
 * Ushort layer-two event codes, from Device at one to SubscribeRequest at six.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum MessageLayer2Event : ushort
  {
    None = 0,
    Device = 1,
    Terminal = 2,
    Acknowledge = 3,
    DeviceList = 4,
    Events = 5,
    SubscribeRequest = 6
  }
}
