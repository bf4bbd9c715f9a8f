/*
 * A holder of remote ENet devices can be asked, or forced, to give one back.
 */
using Torverex.Devices.Contracts.Internal.Enet.Management;

namespace Torverex.Devices.ENet.Management
{
  internal interface IEnetDeviceUser
  {
    bool RequestGiveBackDevice(IRemoteENetDevice device);
    void ForceGiveBackDevice(IRemoteENetDevice device);
  }
}
