using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.DigitalInput;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	/// <summary>
	/// Implements IFunctionalInterfaceFactory which provides DigitalInputInterfaces for ENet Devices through the createFunctionalInterface method
	/// </summary>
	public sealed class ENetFunctionalInterfaceFactoryDigitalInput : IFunctionalInterfaceFactory<IDigitalInputInterface>
	{
		/// <summary>
		/// creates a DigitalInputInterface from the given parameters
		/// </summary>
		/// <param name="systemDevice">the underline selected hardware model this device should be based off of</param>
		/// <param name="liveDevice">the actual physical device to communicate too</param>
		/// <returns>
		/// a DigitalInputInterface created from the given parameters
		/// or null of the deviceTye from <paramref name="liveDevice"/> does not function as a digital input device
		/// </returns>
		public IDigitalInputInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
		{
			// Null unless the live device is a legacy ENet2 i/o module of one of the listed types.
			ENetDigitalInputInterface niDigitalInput = null;

			var deviceLegacy = liveDevice as LiveENet2InterfaceLegacy;
			if (deviceLegacy != null)
			{
				// Only the Butler i/o modules have digital inputs; other legacy device types fall
				// through and yield null.
				switch (deviceLegacy.ENetDeviceType)
				{
					case ENetDeviceType.Butler:
					case ENetDeviceType.ButlerXt:
					case ENetDeviceType.ButlerXt2:
					case ENetDeviceType.ButlerXtDi:
						niDigitalInput = new ENet2DigitalInputInterfaceLegacy(systemDevice, deviceLegacy);
						break;
				}
			}


			return niDigitalInput;
		}
	}
}
