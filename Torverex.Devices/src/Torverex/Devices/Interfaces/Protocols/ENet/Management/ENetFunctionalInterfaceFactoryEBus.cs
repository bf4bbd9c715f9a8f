using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.EBus;
using Torverex.Devices.Interfaces.EBus.Topology;
using System;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	/// <summary>
	/// Implements IFunctionalInterfaceFactory which provides EbusInterface instances for enet devices through the createFunctionalInterface method
	/// </summary>
	public sealed class ENetFunctionalInterfaceFactoryEBus : IFunctionalInterfaceFactory<IEBusInterface>
	{
		/// <summary>
		/// Create a EbusInterface from the given parameters
		/// </summary>
		/// <param name="systemDevice">the underline selected hardware model this device should be based off of</param>
		/// <param name="liveDevice">the actual physical device to communicate to</param>
		/// <returns>
		/// A EbusInterface based of the given parameters or null if this device does not function as a Ebus device
		/// </returns>
		public IEBusInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
		{
			ENetEBusInterface enetFunctionalInterfaceBaseEBus = null;
			var deviceSympholight = liveDevice as LiveENet2InterfaceSympl;

			if (deviceSympholight != null && deviceSympholight.HardwareType == SymplHardwareType.Ebus)
			{
				// Only EBus hardware gets the EBus interface.
				enetFunctionalInterfaceBaseEBus = new ENet2EBusInterfaceSympl(systemDevice, deviceSympholight);
			}
			return enetFunctionalInterfaceBaseEBus;
		}
	}
}
