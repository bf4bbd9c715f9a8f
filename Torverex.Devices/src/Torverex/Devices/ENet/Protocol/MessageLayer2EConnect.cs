/*
 * Ushort layer-two codes for setting, getting, reporting and replying EConnect values.
 */
namespace Torverex.Devices.ENet.Protocol
{
  internal enum MessageLayer2EConnect : ushort
  {
    None = 0,
    EconnectValuesSet = 1,
    EconnectValuesGet = 2,
    EconnectValuesChanged = 3,
    EconnectValuesReply = 4
  }
}
