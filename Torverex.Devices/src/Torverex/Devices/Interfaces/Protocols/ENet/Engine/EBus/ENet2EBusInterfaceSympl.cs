/*
 * Tracks the devices on an EBus and writes EBus variables through a driver that reports the whole
 * bus in one status response. UpdateBusStatus asks for that status. Each response builds a new
 * device list from its Ready or Bound entries, reusing existing objects that have the same Uid,
 * then replaces the list and its read-only wrapper and raises BusChanged. Writes send all given
 * variables in one scheduled packet, and incoming EBus events are passed on only at License8 or
 * higher.
 */
using System;
using System.Collections.ObjectModel;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.EBus;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

using SendResultEnum = Torverex.Devices.Interfaces.Protocols.ENet.Engine.FunctionalInterfacePrepareSendMessageResult;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.EBus
{
	internal sealed class ENet2EBusInterfaceSympl : ENetEBusInterface
	{
		private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();
		private readonly ENet2FunctionalInterfaceAssistantSympl _assistant;
		/// <summary>
		/// Replaced by a new list on each status response and not changed afterwards, so a wrapper
		/// returned earlier by GetConnectedDevices keeps showing the older snapshot.
		/// </summary>
		private System.Collections.Generic.List<IEBusDeviceInfo> _knownDevices = new System.Collections.Generic.List<IEBusDeviceInfo>();
		private ReadOnlyCollection<IEBusDeviceInfo> _knownDevicesReadOnly;
		private long _lastSendTimestamp;

		public ENet2EBusInterfaceSympl(ISystemDevice device, LiveENet2InterfaceSympl driver)
			: base(device, driver)
		{
			if (driver == null) throw new ArgumentNullException(nameof(driver));

			_assistant = new ENet2FunctionalInterfaceAssistantSympl(driver);
			_knownDevicesReadOnly = _knownDevices.AsReadOnly();

			driver.MessageReceived += HandleManagedENetDeviceMessageReceived;
			driver.IsConnectedChanged += HandleManagedENetDeviceIsConnectedChanged;
		}

		public override void Dispose()
		{
			if (LiveInterface is LiveENet2InterfaceSympl liveInterface)
			{
				liveInterface.MessageReceived -= HandleManagedENetDeviceMessageReceived;
				liveInterface.IsConnectedChanged -= HandleManagedENetDeviceIsConnectedChanged;
			}
			_assistant.Dispose();
		}

		public override void UpdateBusStatus()
		{
			// Protection is ignored for the status request, while writes follow the caller's
			// ignoreProtection flag.
			if (_assistant.PrepareSendMessage(out var liveDevice, true) == SendResultEnum.Ok)
			{
				liveDevice.SendIfConnected(ENet2MessageCreator.CreateENetECubeEBusGetStatus());
				_assistant.FinalizeSendMessage();
			}
		}

		public override ReadOnlyCollection<IEBusDeviceInfo> GetConnectedDevices()
		{
			return _knownDevicesReadOnly;
		}

		public override void WriteEBusData(bool ignoreProtection, params IEBusPnvData[] variables)
		{
			if (_assistant.PrepareSendMessage(out var liveDevice, ignoreProtection) == SendResultEnum.Ok)
			{
				// One entry per variable in the given order; there is no timeslot range check and
				// no merging of duplicates, so nothing is cached between calls.
				ENetECubeEBusVariable[] eBusVars = new ENetECubeEBusVariable[variables.Length];
				for (int i = 0; i < variables.Length; i++)
				{
					eBusVars[i] = new ENetECubeEBusVariable()
					{
						Timeslot = variables[i].Timeslot,
						Pnv = variables[i].NetworkVariable,
						Data1 = variables[i].Data1,
						Data2 = variables[i].Data2,
						Data3 = variables[i].Data3,
						Data4 = variables[i].Data4,
					};
				}

				// Same timing rule as the legacy driver: 20 ms ahead and at least 30 ms after the
				// last send. For example, counter 1,000,000 gives 1,020,000, and a last send at
				// 1,010,000 moves it to 1,040,000.
				long now = Base.Utils.HighResolutionCounter.Microseconds + 20000;
				// Example of spacing: two writes 5 ms apart get times 30 ms apart.
				if ((_lastSendTimestamp + 30000) > now)
				{
					// We are out of date, but should send a grouped packet ASAP.
					now = _lastSendTimestamp + 30000;
				}
				_lastSendTimestamp = now;
				liveDevice.ScheduleIfConnected(ENet2MessageCreator.CreateENetECubeEBusWrite(eBusVars), now + 30000, now);

				_assistant.FinalizeSendMessage();
			}
		}

		private void HandleManagedENetDeviceMessageReceived(object sender, Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs.ENet2MessageReceivedEventArgs e)
		{
			if (e.Message is ENetECubeEBusGetStatusResponse resp)
			{
				// Devices that are missing from the response or not Ready or Bound are left out of
				// the new list and so disappear from the bus.
				System.Collections.Generic.List<IEBusDeviceInfo> currentInfo = new System.Collections.Generic.List<IEBusDeviceInfo>();
				// A null device list yields an empty list, so every known device is dropped and
				// BusChanged is still raised.
				if (resp.DeviceList != null)
				{
					for (int i = 0; i < resp.DeviceList.Length; i++)
					{
						var respContainer = resp.DeviceList[i];
						if (respContainer.ConnectionState == EBusConnectionState.Ready ||
							respContainer.ConnectionState == EBusConnectionState.Bound)
						{
							IEBusDeviceInfo foundDevice = null;
							for (int j = 0; j < _knownDevices.Count; j++)
							{
								var knownDevice = _knownDevices[j];
								if (knownDevice.Uid == respContainer.UID)
								{
									foundDevice = knownDevice;
									break;
								}
							}

							if (foundDevice == null)
							{
								foundDevice = new EBusDeviceInfo(
									respContainer.Timeslot,
									respContainer.UID,
									respContainer.Type,
									respContainer.Version1,
									respContainer.Version2,
									respContainer.Version3,
									respContainer.ConnectionState);
							}
							else
							{
								foundDevice.Timeslot = respContainer.Timeslot;
								foundDevice.ConnectionState = respContainer.ConnectionState;
							}

							currentInfo.Add(foundDevice);
						}
					}
				}

				_knownDevices = currentInfo;
				_knownDevicesReadOnly = _knownDevices.AsReadOnly();
				OnBusChanged();
			}
			else if (e.Message is ENetECubeEBusEvent evt && _protectionService.LicenseLevel >= LicenseLevel.License8)
			{
				// The event's timeslot, variable and four data values are passed on unchanged.
				OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData(evt.Timeslot, evt.Pnv, evt.Data1, evt.Data2, evt.Data3, evt.Data4)));
			}
		}

		private void HandleManagedENetDeviceIsConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			// Each reconnect asks for the bus status again; a disconnect leaves the list as it is.
			if (e.NewValue)
				UpdateBusStatus();
		}
	}
}
