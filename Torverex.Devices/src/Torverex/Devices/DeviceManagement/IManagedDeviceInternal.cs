/*
 * Extends IManagedDevice with settable SystemDevice and LiveDevice properties, the latter
 * redeclared with new, and with comparison against other managed devices.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.DeviceManagement
{
  internal interface IManagedDeviceInternal : IManagedDevice, IComparable<IManagedDevice>
  {
    ISystemDevice SystemDevice { get; set; }
    new ILiveDevice LiveDevice { get; set; }
  }
}
