/*
 * Abstract base for relay functional interfaces that adds the sole-functional marker and makes
 * subclasses implement Dispose.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;

namespace Torverex.Devices
{
	internal abstract class RelayInterface : LiveFunctionalInterface, ISoleFunctionalInterface, IFunctionalInterface, IDisposable
	{
		public abstract void Dispose();

		protected RelayInterface(ISystemDevice device, ILiveDevice liveDevice)
			: base(device, liveDevice)
		{
		}
	}
}
