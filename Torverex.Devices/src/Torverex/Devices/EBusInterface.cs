/*
 * Abstract base for EBus functional interfaces that adds the sole-functional marker and makes
 * subclasses implement Dispose; construction passes straight to the shared EBus base.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols;
using Torverex.Devices.Interfaces.EBus;

namespace Torverex.Devices
{
	internal abstract class EBusInterface : Interfaces.EBus.EBusInterface, ISoleFunctionalInterface, IFunctionalInterface, IDisposable
	{
        public abstract void Dispose();

		protected EBusInterface(ISystemDevice device, ILiveDevice liveDevice)
            : base(device, liveDevice)
		{
		}
	}
}
