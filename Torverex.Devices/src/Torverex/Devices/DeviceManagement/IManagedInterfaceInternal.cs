using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.DeviceManagement
{
  /// <summary>
  /// A managed device that is an interface (controller), as the devices manager and its device
  /// handlers keep it: the internal managed-device view plus the public managed-interface contract.
  /// </summary>
  internal interface IManagedInterfaceInternal : IManagedDeviceInternal, IManagedInterface
  {
  }
}
