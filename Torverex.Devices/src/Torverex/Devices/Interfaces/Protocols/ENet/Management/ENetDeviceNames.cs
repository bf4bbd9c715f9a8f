/*
 * Maps a managed ENet device to a display name taken from LocalizedStrings by switching on its
 * device type. Sympholight devices that also implement IEnetDeviceSympholight get a second switch
 * on their hardware type, which gives a more specific name. No state is kept, so the names follow
 * whatever LocalizedStrings returns at call time.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using System;
using System.Text;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	/// <summary>
	/// Provides type names for ENet devices to be used in a GUI or with util classes 
	/// </summary>
	public static class ENetDeviceNames
	{
		/// <summary>
		/// Gets the type name of an ENetDevice by its ENetDeviceType
		/// </summary>
		public static string GetDeviceTypeName(IManagedENetInterface enetDevice)
		{
			// enetDevice must not be null, because reading ENetDeviceType from a null reference
			// throws NullReferenceException.
			switch (enetDevice.ENetDeviceType)
			{
                case Contracts.Internal.Enet.Protocol.ENetDeviceType.AccessControl: return LocalizedStrings.AccessControl;
				case Contracts.Internal.Enet.Protocol.ENetDeviceType.Ascii: return LocalizedStrings.Ascii;
				case Contracts.Internal.Enet.Protocol.ENetDeviceType.BasicED3: return LocalizedStrings.BasicED3;
				case Contracts.Internal.Enet.Protocol.ENetDeviceType.BasicED4: return LocalizedStrings.BasicED4;
				case Contracts.Internal.Enet.Protocol.ENetDeviceType.BasicED5: return LocalizedStrings.BasicED5;
				case Contracts.Internal.Enet.Protocol.ENetDeviceType.BuildingBlockIO: return LocalizedStrings.BuildingBlockIO;
				case Contracts.Internal.Enet.Protocol.ENetDeviceType.Dali: return LocalizedStrings.DaliInterface;
				case Contracts.Internal.Enet.Protocol.ENetDeviceType.DigitalIO: return LocalizedStrings.DigitalIO;
				case Contracts.Internal.Enet.Protocol.ENetDeviceType.DmxNodeAndBridge: return LocalizedStrings.DmxNodeAndBridge;
				case Contracts.Internal.Enet.Protocol.ENetDeviceType.Ebus: return LocalizedStrings.Ebus;
				case Contracts.Internal.Enet.Protocol.ENetDeviceType.Egroup: return LocalizedStrings.EGroup;
				case Contracts.Internal.Enet.Protocol.ENetDeviceType.Relay: return LocalizedStrings.Relay;
				case Contracts.Internal.Enet.Protocol.ENetDeviceType.Sympholight:
					// The as cast gives null when the device does not implement
					// IEnetDeviceSympholight. Such a device skips the hardware-type switch and is
					// named with the generic Sympholight string.
					var deviceAsSympholight = enetDevice as IEnetDeviceSympholight;
					if(deviceAsSympholight != null)
					{
						// A hardware type with no case here leaves this switch without returning.
						// It then falls to the generic Sympholight name below, so adding a
						// hardware type needs no change here unless it should get its own name.
						switch(deviceAsSympholight.HardwareType)
						{
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.Startup: return LocalizedStrings.Startup;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.StartupUser: return LocalizedStrings.StartupUser;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplMaster: return LocalizedStrings.SymplMaster;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplSlave: return LocalizedStrings.SymplSlave;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplPlus: return LocalizedStrings.SymplPlus;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplUserSlave: return LocalizedStrings.SymplUserSlave;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplUsbMaster: return LocalizedStrings.SymplUsbMaster;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplEthernetMaster: return LocalizedStrings.SymplEthernetMaster;
                            case Contracts.Internal.Enet.Protocol.SymplHardwareType.MasterBlockController: return LocalizedStrings.MasterBlockController;
                            case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplUserMaster: return LocalizedStrings.SymplUserMaster;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplMasterOne: return LocalizedStrings.SymplMasterOne;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplSlaveReplicator: return LocalizedStrings.SymplSlaveReplicator;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplReplicatorUnit: return LocalizedStrings.SymplReplicatorUnit;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplOrbitMaster: return LocalizedStrings.SymplOrbitMaster;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplOrbitBase: return LocalizedStrings.SymplOrbitBase;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplOrbitSlave: return LocalizedStrings.SymplOrbitSlave;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplServiceSlave: return LocalizedStrings.SymplServiceSlave;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplOrbitFifo: return LocalizedStrings.SymplOrbitFifo;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplOrbitSelfCompiling: return LocalizedStrings.SymplOrbitSelfCompiling;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplOrbitStore: return LocalizedStrings.SymplOrbitStore;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.StartupUserSlave: return LocalizedStrings.StartupUserSlave;
							case Contracts.Internal.Enet.Protocol.SymplHardwareType.SymplStarLightEZ:	return LocalizedStrings.StarLightEZ;

						}
					}
					// This line is reached in two cases: the cast failed, or the hardware type was
					// not listed. The return is needed because a C# case section may not fall
					// through into the next case.
					return LocalizedStrings.Sympholight;
                case Contracts.Internal.Enet.Protocol.ENetDeviceType.MicroSerial: return LocalizedStrings.MicroSerial;
				case Contracts.Internal.Enet.Protocol.ENetDeviceType.Router: return LocalizedStrings.Router;
				case Contracts.Internal.Enet.Protocol.ENetDeviceType.VideoInput: return LocalizedStrings.VideoInput;
				// Device types without a case are formatted into the localized template through
				// the enum's ToString. A named member shows its name, and a value with no named
				// member shows its number.
				default: return String.Format(LocalizedStrings.UnknownENetDeviceWithType, enetDevice.ENetDeviceType);
			}
		}
	}
}
