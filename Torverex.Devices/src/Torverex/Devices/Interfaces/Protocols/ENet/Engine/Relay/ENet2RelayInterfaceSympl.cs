/*
 * Drives relays through digital I/O slot 0 of an ENet device and checks the result by reading that
 * slot back. _currentBitfield holds the wanted relay states, one bit per relay. A feedback state
 * moves from Uninitialized, where the first read adopts the hardware state, to Pending after a
 * write, to Confirmed once a read-back matches. While Pending, a 500 ms timer rewrites every relay
 * from the bitfield and reads again. Gaining connection, License8 or the Application runlevel all
 * go through the same connect handler, which turns the timer on or off and requests a fresh read.
 */
using System;
using System.Threading;
using Autofac;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Relay.Topology;

using Timer = System.Timers.Timer;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;

using SendResultEnum = Torverex.Devices.Interfaces.Protocols.ENet.Engine.FunctionalInterfacePrepareSendMessageResult;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.Relay
{
	internal sealed class ENet2RelayInterfaceSympl : ENetRelayInterface
	{
		private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();
		private readonly ENet2FunctionalInterfaceAssistantSympl _assistant;
		/// <summary>
		/// Bit i holds the wanted state of relay i; it is also what GetHardwareRelayState returns.
		/// </summary>
		private uint _currentBitfield;
		private RelayFeedbackState _feedbackState;
		private readonly Timer _updateTimer;

		public ENet2RelayInterfaceSympl(ISystemDevice device, ILiveENet2InterfaceSympl driver)
			: base(device, driver)
		{
			if (driver == null) throw new ArgumentNullException(nameof(driver));
			_assistant = new ENet2FunctionalInterfaceAssistantSympl((IManagedENetInterfaceInternal)driver);
			driver.MessageReceived += HandleManagedENetDeviceMessageReceived;
			driver.IsConnectedChanged += HandleManagedENetDeviceIsConnectedChanged;
			_assistant.RunlevelChanged += HandleDeviceRunlevelChanged;
			_protectionService.CurrentLicenseLevelChanged += HandleProtectionServiceCurrentLicenseLevelChanged;
			// Interval in milliseconds; the timer only starts when the connect handler enables it.
			_updateTimer = new Timer(500.0);
			_updateTimer.Elapsed += HandleUpdateTimerElapsed;
		}

		public override void Dispose()
		{
			_updateTimer.Dispose();
			_assistant.RunlevelChanged -= HandleDeviceRunlevelChanged;
			_protectionService.CurrentLicenseLevelChanged -= HandleProtectionServiceCurrentLicenseLevelChanged;
			if (LiveInterface is LiveENet2InterfaceSympl liveInterface)
			{
				liveInterface.MessageReceived -= HandleManagedENetDeviceMessageReceived;
				liveInterface.IsConnectedChanged -= HandleManagedENetDeviceIsConnectedChanged;
			}

			_assistant.Dispose();
		}

		public override uint GetHardwareRelayState()
		{
			return _currentBitfield;
		}

		public override void SetHardwareRelays(uint bitmask, uint state)
		{
			if (_assistant.PrepareSendMessage(out var liveDevice) == SendResultEnum.Ok)
			{
				// Only bits set in bitmask change; for example, current 0b0011 with bitmask 0b0110
				// and state 0b0100 becomes 0b0101.
				for (int i = 0; i < 32; i++)
				{
					if ((bitmask & (1 << i)) != 0)
					{
						if ((state & (1 << i)) != 0)
							_currentBitfield |= (uint)(1 << i);
						else
							_currentBitfield &= (uint)~(1 << i);
					}
				}

				((ENet2DeviceConfigurationSymplRelay)LiveInterface.DeviceConfiguration)?.Update(_currentBitfield);
				// Set before the read is sent, so the read-back can move the state to Confirmed.
				_feedbackState = RelayFeedbackState.Pending;
				// The write sends the caller's state and bitmask as given, and the read covers
				// every bit of the slot.
				liveDevice.SendIfConnected(ENet2MessageCreator.CreateENetECubeDigitalIoWrite(0, state, bitmask));
				liveDevice.SendIfConnected(ENet2MessageCreator.CreateENetECubeDigitalIoRead(0, uint.MaxValue));
				_assistant.FinalizeSendMessage();
			}
		}

		private void HandleUpdateTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (_feedbackState == RelayFeedbackState.Pending)
			{
				if (_assistant.PrepareSendMessage(out var liveDevice) == SendResultEnum.Ok)
				{
					uint fullMask = 0;
					// Builds a mask of the low RelayCount bits, for example 0b1111 for four
					// relays, so every relay is rewritten from the bitfield rather than only the
					// last bitmask.
					for (int i = 0; i < RelayCount; i++)
					{
						fullMask |= (1u << i);
					}
					liveDevice.SendIfConnected(ENet2MessageCreator.CreateENetECubeDigitalIoWrite(0, _currentBitfield, fullMask));
					liveDevice.SendIfConnected(ENet2MessageCreator.CreateENetECubeDigitalIoRead(0, uint.MaxValue));
					_assistant.FinalizeSendMessage();
				}
			}
		}

		private void HandleManagedENetDeviceIsConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			// The retry timer runs only while the handler's value is true.
			_updateTimer.Enabled = e.NewValue;
			if (e.NewValue)
			{
				IBusInterface busInterface = Device.FindSoleInterface(RelayBusInterface.Type);
				if (busInterface != null && busInterface.GetAttributeValueOrDefault(RelayBusInterface.AttributeInitializeOnLoad))
					UpdateRelaysFromBusInterface(busInterface);
				if (_assistant.PrepareSendMessage(out var liveDevice) == SendResultEnum.Ok)
				{
					// Uninitialized makes the next read-back overwrite the masked bits of the
					// bitfield with what the hardware reports.
					_feedbackState = RelayFeedbackState.Uninitialized;
					liveDevice.SendIfConnected(ENet2MessageCreator.CreateENetECubeDigitalIoRead(0, uint.MaxValue));
					_assistant.FinalizeSendMessage();
				}
			}
		}

		private void HandleProtectionServiceCurrentLicenseLevelChanged(object sender, ValueChangedEventArgs<LicenseLevel> e)
		{
			// Treats License8 or higher as connected; a change between two such levels runs the
			// connect steps again.
			HandleManagedENetDeviceIsConnectedChanged(sender, new ValueChangedEventArgs<bool>(e.OldValue >= LicenseLevel.License8, e.NewValue >= LicenseLevel.License8));
		}

		private void HandleDeviceRunlevelChanged(object sender, ValueChangedEventArgs<ECubeRunlevel> e)
		{
			// Treats the Application runlevel as connected, so leaving it stops the timer and
			// entering it requests a fresh read.
			HandleManagedENetDeviceIsConnectedChanged(sender, new ValueChangedEventArgs<bool>(e.OldValue == ECubeRunlevel.Application, e.NewValue == ECubeRunlevel.Application));
		}

		private void HandleManagedENetDeviceMessageReceived(object sender, Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs.ENet2MessageReceivedEventArgs e)
		{
			// Only replies for slot 0 are used.
			if (e.Message is ENetECubeDigitalIoResponse ioResp && ioResp.SlotNumber == 0)
			{
				switch (_feedbackState)
				{
					case RelayFeedbackState.Uninitialized:
						// Bits inside the reply mask come from the hardware and others are kept;
						// for example, bitfield 0b1010, mask 0b0011 and data 0b0001 give 0b1001.
						_currentBitfield = (ioResp.SlotData & ioResp.Mask) | (_currentBitfield & ~ioResp.Mask);
						((ENet2DeviceConfigurationSymplRelay)LiveInterface.DeviceConfiguration)?.Update(_currentBitfield);
						_feedbackState = RelayFeedbackState.Confirmed;
						break;

					// A Pending read-back confirms only if the merged value equals the wanted
					// bitfield; otherwise the state stays Pending and the timer retries, and
					// replies while Confirmed are ignored.
					case RelayFeedbackState.Pending when _currentBitfield == ((ioResp.SlotData & ioResp.Mask) | (_currentBitfield & ~ioResp.Mask)):
						_feedbackState = RelayFeedbackState.Confirmed;
						break;
				}
			}
		}

		/// <summary>
		/// Whether the hardware relay state has been read, written and awaiting read-back, or
		/// matches the bitfield.
		/// </summary>
		private enum RelayFeedbackState
		{
			Uninitialized,
			Pending,
			Confirmed
		};
	}
}
