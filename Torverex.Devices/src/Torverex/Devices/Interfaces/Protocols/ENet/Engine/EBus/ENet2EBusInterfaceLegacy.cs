/*
 * Tracks the devices on an EBus and writes LED and command data to them, using a driver that
 * reports bus members one index at a time. UpdateBusStatus copies the known list into a pending
 * list and sends a bus-status request. The reply starts a walk that asks for the client setup at
 * indices 0 to 31, one request per reply. Each Ready or Bound reply adds or updates a device and
 * clears it from pending, and when the walk ends every device still pending is dropped and
 * BusChanged is raised. Device events are passed on only at License8 or higher.
 */
using System;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.EBus;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using SendResultEnum = Torverex.Devices.Interfaces.Protocols.ENet.Engine.FunctionalInterfacePrepareSendMessageResult;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.EBus
{
	internal sealed class ENet2EBusInterfaceLegacy : ENetEBusInterface
	{
		/// <summary>
		/// Length of both LED caches and of the per-write change flags; LED writes for timeslot 8
		/// or higher are skipped.
		/// </summary>
		private const int SupportedTimeslots = 8;
		private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();
		private readonly ENet2FunctionalInterfaceAssistantLegacy _assistant;
		private readonly System.Collections.Generic.List<IEBusDeviceInfo> _knownDevices = new System.Collections.Generic.List<IEBusDeviceInfo>();
		private readonly System.Collections.Generic.List<IEBusDeviceInfo> _pendingDevices = new System.Collections.Generic.List<IEBusDeviceInfo>();
		private readonly System.Collections.ObjectModel.ReadOnlyCollection<IEBusDeviceInfo> _knownDevicesReadOnly;
		/// <summary>
		/// Last LED state per timeslot; every packet for a timeslot carries both its cached state
		/// and its cached function, even if only one changed.
		/// </summary>
		private readonly uint[] _currentLedState = new uint[SupportedTimeslots];
		private readonly uint[] _currentLedFunction = new uint[SupportedTimeslots];
		/// <summary>
		/// Bus index asked for next during a walk; it runs from 0 up to at most 31.
		/// </summary>
		private byte _nextIndexToRetrieve;
		/// <summary>
		/// False while a walk is running; it starts true so the first UpdateBusStatus keeps the
		/// (empty) list instead of clearing it.
		/// </summary>
		private bool _busUpdateComplete = true;
		/// <summary>
		/// Microsecond time given to the last LED packet, used to space the next one at least 30 ms
		/// later.
		/// </summary>
		private long _lastSendTimestamp;

		public ENet2EBusInterfaceLegacy(ISystemDevice device, LiveENet2InterfaceLegacy driver)
			: base(device, driver)
		{
			if (driver == null) throw new ArgumentNullException(nameof(driver));

			_assistant = new ENet2FunctionalInterfaceAssistantLegacy(driver);
			_knownDevicesReadOnly = _knownDevices.AsReadOnly();

			driver.ENet2MessageReceived += HandleManagedENetDeviceMessageReceived;
			driver.IsConnectedChanged += HandleManagedENetDeviceIsConnectedChanged;
		}

		public override void Dispose()
		{
			if (LiveInterface is LiveENet2InterfaceLegacy liveInterface)
			{
				liveInterface.ENet2MessageReceived -= HandleManagedENetDeviceMessageReceived;
				liveInterface.IsConnectedChanged -= HandleManagedENetDeviceIsConnectedChanged;
			}
			_assistant.Dispose();
		}

		public override void UpdateBusStatus()
		{
			// A walk that never finished leaves the list in an unknown state, so the whole known
			// list is emptied and BusChanged is raised before starting again.
			if (!_busUpdateComplete)
			{
				for (int i = 0; i < _pendingDevices.Count; i++)
				{
					_knownDevices.Remove(_pendingDevices[i]);
				}
				_knownDevices.Clear();
				OnBusChanged();
			}
			// Every known device starts as pending; each Ready or Bound reply removes its device,
			// and whatever is left when the walk ends is removed from the known list.
			_busUpdateComplete = false;
			_pendingDevices.Clear();
			_pendingDevices.AddRange(_knownDevices);

			// If the request cannot be sent, _busUpdateComplete stays false, so the next call
			// empties the known list.
			if (_assistant.PrepareSendMessage(out var liveDevice) == SendResultEnum.Ok)
			{
				liveDevice.SendMessage(ENet2MessageCreator.CreateENetCommandBasic(ENetCommandBasicClass.PyxosBusStatusGet));
				_assistant.FinalizeSendMessage();
			}
		}

		public override System.Collections.ObjectModel.ReadOnlyCollection<IEBusDeviceInfo> GetConnectedDevices()
		{
			return _knownDevicesReadOnly;
		}

		public override void WriteEBusData(bool ignoreProtection, params IEBusPnvData[] variables)
		{
			// One flag per timeslot, so a timeslot named several times in one call goes out as one
			// entry with its final values.
			bool[] changedTimlsots = new bool[SupportedTimeslots];

			for (int i = 0; i < variables.Length; i++)
			{
				switch (variables[i].NetworkVariable)
				{
					case EBusPnv.EBusLedState:
						if (variables[i].Timeslot < SupportedTimeslots)
						{
							_currentLedState[variables[i].Timeslot] = variables[i].Data;
							changedTimlsots[variables[i].Timeslot] = true;
						}
						break;

					case EBusPnv.EBusLedFunction:
						if (variables[i].Timeslot < SupportedTimeslots)
						{
							_currentLedFunction[variables[i].Timeslot] = variables[i].Data;
							changedTimlsots[variables[i].Timeslot] = true;
						}
						break;
				}
			}

			// The caches are updated before this check, so values from a failed send still go out
			// with a later write to the same timeslot.
			if (_assistant.PrepareSendMessage(out var liveDevice, ignoreProtection) == SendResultEnum.Ok)
			{
				// Changed timeslots are packed at the front in ascending order; unused trailing
				// slots keep their default value.
				ENetEventTerminalEntry[] entries = new ENetEventTerminalEntry[SupportedTimeslots];
				for (int i = 0, entriesSent = 0; i < changedTimlsots.Length; i++)
				{
					if (changedTimlsots[i])
					{
						entries[entriesSent] = new ENetEventTerminalEntry
						{
							Valid = 1,
							Timeslot = (byte)i,
							LedState = _currentLedState[i],
							LedFunction = _currentLedFunction[i]
						};
						entriesSent++;
					}
				}

				// Times are in microseconds and target 20 ms ahead. If that is less than 30 ms after
				// the last send, this one goes 30 ms after it. For example, counter 1,000,000 gives
				// 1,020,000, and a last send at 1,010,000 moves it to 1,040,000.
				long now = Base.Utils.HighResolutionCounter.Microseconds + 20000;
				if ((_lastSendTimestamp + 30000) > now)
				{
					// We are out of date, but should send a grouped packet ASAP.
					now = _lastSendTimestamp + 30000;
				}
				_lastSendTimestamp = now;
				// The packet is given the computed time and a second time 30 ms after it.
				liveDevice.ScheduleIfConnected(ENet2MessageCreator.CreateENetEventTerminal(entries), now + 30000, now);

				// Command variables are not cached and are sent immediately, one message each,
				// after the LED packet has been scheduled.
				for (int i = 0; i < variables.Length; i++)
				{
					if (variables[i].NetworkVariable == EBusPnv.EBusCommand)
					{
						liveDevice.SendMessage(ENet2MessageCreator.CreateENetEventDevice(ENetEventDeviceClass.Cmd, variables[i].Timeslot, variables[i].Data));
					}
				}

				_assistant.FinalizeSendMessage();
			}
		}

		private void HandleManagedENetDeviceMessageReceived(object sender, Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs.ENet2MessageReceivedEventArgs e)
		{
			if (e.Message is ENetCommandBasic basic)
			{
				switch (basic.CommandClass)
				{
					// The reply to the bus-status request starts the walk at index 0.
					case ENetCommandBasicClass.PyxosBusStatusGet:
						_nextIndexToRetrieve = 0;
						QueryNextIndex();
						break;

					case ENetCommandBasicClass.PyxosClientSetupGet:
						var resp = CmdPyxosClientSetupGetResp.FromByteArray(basic.Data);
						// Only Ready or Bound devices are recorded; they are matched by Uid, so an
						// existing object keeps its identity and only its timeslot and state are
						// updated.
						if (resp != null &&
							(resp.ConnectionState == EBusConnectionState.Ready ||
							resp.ConnectionState == EBusConnectionState.Bound))
						{
							IEBusDeviceInfo foundDevice = null;
							for (int i = 0; i < _knownDevices.Count; i++)
							{
								var knownDevice = _knownDevices[i];
								if (knownDevice.Uid == resp.UID)
								{
									foundDevice = knownDevice;
									break;
								}
							}

							if (foundDevice == null)
							{
								foundDevice = new EBusDeviceInfo(resp.Timeslot, resp.UID, resp.Type, resp.Version1, resp.Version2, resp.Version3, resp.ConnectionState);
								_knownDevices.Add(foundDevice);
							}
							else
							{
								foundDevice.Timeslot = resp.Timeslot;
								foundDevice.ConnectionState = resp.ConnectionState;
								_pendingDevices.Remove(foundDevice);
							}
						}

						// The walk goes on while replies are Ok, not Unreachable and below index
						// 31; for example, the reply for index 31 always ends it, so at most 32
						// indices are asked for.
						if (resp != null && resp.Status == ENetCommandStatus.Ok &&
							resp.ConnectionState != EBusConnectionState.Unreachable && _nextIndexToRetrieve < 31)
						{
							_nextIndexToRetrieve++;
							QueryNextIndex();
						}
						else
						{
							// A null reply also ends the walk here.
							_busUpdateComplete = true;
							for (int i = 0; i < _pendingDevices.Count; i++)
							{
								_knownDevices.Remove(_pendingDevices[i]);
							}
							_pendingDevices.Clear();
							OnBusChanged();
						}

						break;
				}
			}
			else if (e.Message is ENetEventDevice evt && _protectionService.LicenseLevel >= LicenseLevel.License8)
			{
				// Events are mapped by class to an EBus variable on the event's channel; class 9
				// is mapped the same way as Jogstate, and other classes are ignored.
				switch (evt.Class)
				{
					case ENetEventDeviceClass.KeyPressed:
						OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)evt.Channel, EBusPnv.EBusKeyPressed, evt.Value)));
						break;

					case ENetEventDeviceClass.KeyReleased:
						OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)evt.Channel, EBusPnv.EBusKeyReleased, evt.Value)));
						break;

					case ENetEventDeviceClass.Jogstate:
					case (ENetEventDeviceClass)9:
						OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)evt.Channel, EBusPnv.EBusJogStates, evt.Value)));
						break;

					case ENetEventDeviceClass.Resp:
						OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)evt.Channel, EBusPnv.EBusResponse, evt.Value)));
						break;

					case ENetEventDeviceClass.Ir:
						OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)evt.Channel, EBusPnv.EBusIr, evt.Value)));
						break;
				}
			}
		}

		private void HandleManagedENetDeviceIsConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			// Each reconnect starts a new walk; a disconnect does nothing.
			if (e.NewValue)
				UpdateBusStatus();
		}

		private void QueryNextIndex()
		{
			if (_assistant.PrepareSendMessage(out var liveDevice, true) == SendResultEnum.Ok)
			{
				// The index goes as a one-byte payload, and protection is ignored so the walk
				// continues at any license level.
				liveDevice.SendMessage(ENet2MessageCreator.CreateENetCommandBasic(ENetCommandBasicClass.PyxosClientSetupGet, new byte[] { _nextIndexToRetrieve }));
				_assistant.FinalizeSendMessage();
			}
		}
	}
}
