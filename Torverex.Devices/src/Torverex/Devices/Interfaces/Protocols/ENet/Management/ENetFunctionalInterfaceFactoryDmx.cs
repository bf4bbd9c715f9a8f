using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.DMX;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Rdm;
using System;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	/// <summary>
	/// Implements IFunctionalInterfaceFactory which provides DmxInterface instances for ENet devices throught the createFunctionalInterface method
	/// </summary>
	public sealed class ENetFunctionalInterfaceFactoryDmx : IFunctionalInterfaceFactory<ITorverexDmxRdmInterface>
	{
		private readonly SympholightRdmManager _sympholightRdmManager;

		/// <summary>
		/// Creates the factory with the rdm manager handed to the created interfaces
		/// </summary>
		public ENetFunctionalInterfaceFactoryDmx(SympholightRdmManager sympholightRdmManager)
		{
			_sympholightRdmManager = sympholightRdmManager;
		}

		/// <summary>
		/// Creates a DmxInterface based off of the given parameters
		/// </summary>
		/// <param name="systemDevice">the selected hardware model this device should be based off of</param>
		/// <returns>
		/// a DmxInterface built off of the given parameters or null if this device does not function as a Dmx device
		/// </returns>
		public ITorverexDmxRdmInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
		{
			ENetDmxInterface niDmx = null;
			// Every controller type of the legacy ENet2 family has DMX outputs.
			var deviceLegacy = liveDevice as LiveENet2InterfaceLegacy;
			if (deviceLegacy != null)
			{
				niDmx = new ENet2DmxInterfaceLegacy(systemDevice, deviceLegacy, _sympholightRdmManager);
			}

			var deviceSympholight = liveDevice as LiveENet2InterfaceSympl;
			if (deviceSympholight != null)
			{
				// Hardware types not listed, such as the serial, EBus, analog I/O, relay and DALI
				// hardware, get no DMX interface.
				switch (deviceSympholight.HardwareType)
				{
					case SymplHardwareType.Dmx:
					case SymplHardwareType.DmxEpix:
					case SymplHardwareType.DmxPro:
					case SymplHardwareType.DmxEpixPro:
					case SymplHardwareType.DmxEssential:
					case SymplHardwareType.DmxEssential2:
					case SymplHardwareType.DmxPure:
					case SymplHardwareType.DmxPureSalesSample:
					case SymplHardwareType.Bridge:
					case SymplHardwareType.FastDmx:
					case SymplHardwareType.Pixel:
					case SymplHardwareType.PixelDistributorPro8:
					case SymplHardwareType.DotXlq:
					case SymplHardwareType.AlDotSp:
					case SymplHardwareType.AlDotXsSp:
					case SymplHardwareType.AlDotMp:
					case SymplHardwareType.AlDotXsMp:
#if HARDWARE_TYPES_OF_ANOTHER_VERSION
					// Hardware types of another version, which the SymplHardwareType of this
					// version does not have.
					case SymplHardwareType.SymplServiceSlave:
					case SymplHardwareType.SymplSlave:
					case SymplHardwareType.SymplUsbMaster:
					case SymplHardwareType.SymplStarLightEZ:
					case SymplHardwareType.SymplReplicatorUnit:
					case SymplHardwareType.SymplMasterOne:
					case SymplHardwareType.SymplOrbitBase:
					case SymplHardwareType.SymplOrbitSlave:
					case SymplHardwareType.SymplOrbitSelfCompiling:
					case SymplHardwareType.SymplOrbitFifo:
					case SymplHardwareType.SymplOrbitStore:
					case SymplHardwareType.Startup:
					case SymplHardwareType.StartupUser:
					case SymplHardwareType.StartupUserSlave:
					case SymplHardwareType.SymplUserMaster:
					case SymplHardwareType.SymplUserSlave:
					case SymplHardwareType.SymplOrbitMaster:
#endif
						niDmx = new ENet2DmxInterfaceSympl(systemDevice, deviceSympholight, _sympholightRdmManager);
						break;
				}
			}

			return niDmx;
		}
	}
}
