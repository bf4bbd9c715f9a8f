/*
 * Keeps a local copy of a relay bank's state, one bit per relay, and keeps it in step with the
 * hardware over ENet2. SetHardwareRelays changes the copy and sends it, and a 500 ms timer then
 * resends the full state while the status is LocalOverride, until a bank-0 report matches the
 * copy. On connect, and on license or runlevel changes treated as connect events, the status
 * becomes SolicitRelayStatus and the next report is adopted as the local state.
 */
using System;
using System.Timers;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Relay.Topology;
using Timer = System.Timers.Timer;

namespace Torverex.Devices
{
	internal sealed class RelayInterfaceENet2Sympl : RelayInterface
	{
		#region State

		private readonly DisposableReadOnlyReference<ILiveENet2InterfaceSympl> m_InterfaceReference;
		private readonly Timer m_RefreshTimer;

		/// <summary>
		/// Bit i is relay i; changed by SetHardwareRelays and by bank-0 reports.
		/// </summary>
		private uint m_HardwareRelayState;
		/// <summary>
		/// Decides how the next relay-state report is used; see StatusType.
		/// </summary>
		private StatusType m_MessageStatus;

		private readonly ILicenseProvider m_LicenseProvider;

		#endregion State

		#region Construction

		public RelayInterfaceENet2Sympl(ISystemDevice device, ILiveENet2InterfaceSympl enet2InterfaceSympl)
			: base(device, enet2InterfaceSympl)
		{
			m_LicenseProvider = IoC.Get<ILicenseProvider>();

			if (enet2InterfaceSympl == null) throw new ArgumentNullException(Strings.InternalError);

			m_InterfaceReference = new DisposableReadOnlyReference<ILiveENet2InterfaceSympl>(enet2InterfaceSympl);

			enet2InterfaceSympl.MessageReceived += OnMessageReceived;
			enet2InterfaceSympl.IsConnectedChanged += OnIsConnectedChanged;

			m_InterfaceReference.RunlevelChanged += OnRunlevelChanged;

			m_LicenseProvider.LicenseLevelChanged += OnLicenseLevelChanged;

			// Created stopped; OnIsConnectedChanged runs it only while connected.
			m_RefreshTimer = new Timer(500d);
			m_RefreshTimer.Elapsed += OnRefresh;
		}

		#endregion Construction

		#region Disposal

		public override void Dispose()
		{
			m_RefreshTimer.Dispose();
			
			m_InterfaceReference.RunlevelChanged -= OnRunlevelChanged;

            m_LicenseProvider.LicenseLevelChanged -= OnLicenseLevelChanged;

			var i = LiveInterface as ILiveENet2InterfaceSympl;

			if (i != null)
			{
				i.MessageReceived -= OnMessageReceived;
				i.IsConnectedChanged -= OnIsConnectedChanged;
			}
				
			m_InterfaceReference.Dispose();
		}

		#endregion Disposal
		
		#region Methods: RelayInterface Implementation

		public override uint GetHardwareRelayState()
		{
			return m_HardwareRelayState;
		}

		public override void SetHardwareRelays(uint bitmask, uint state)
		{
			RemoteENet2DeviceSympl remote;

			// If the reference can't be taken, nothing changes, not even the local copy.
			if (m_InterfaceReference.TryTake(out remote))
			{
				// Only bits set in bitmask change. Example: local 0b0011, bitmask 0b0110, state
				// 0b0100 gives 0b0101: bit 1 cleared, bit 2 set, bits 0 and 3 kept.
				for (int i = 0; i < 32; ++i)
				{
					if ((bitmask & (1 << i)) != 0)
					{
						if ((state & (1 << i)) != 0)
						{
							m_HardwareRelayState |= (uint)(1 << i);
						}
						else
						{
							m_HardwareRelayState &= ~(uint)(1 << i);
						}
					}
				}

				((IRelayDeviceConfiguration)LiveInterface.DeviceConfiguration)?.SetRelayState(m_HardwareRelayState);

				// Keeps the timer resending until a report agrees with the local copy.
				m_MessageStatus = StatusType.LocalOverride;

				// The unicast carries the caller's raw state and bitmask; the RELAY message with
				// all bits set that follows is the same one OnIsConnectedChanged sends to ask for
				// a report.
				remote.SendMessage(ENet2MessageCreator.Create(RelayState.RELAY_UNICAST, state, bitmask));
				remote.SendMessage(ENet2MessageCreator.Create(ENetFunction.RELAY, UInt32.MaxValue));

				m_InterfaceReference.Release();
			}
		}

		#endregion Methods: RelayInterface Implementation

		#region Methods: Event Handling

		private void OnRefresh(object sender, ElapsedEventArgs args)
		{
			if (m_MessageStatus == StatusType.LocalOverride)
			{
				RemoteENet2DeviceSympl remote;

				if (m_InterfaceReference.TryTake(out remote))
				{
					uint mask = 0;

					// Resends every relay, not only the last changed ones; with RelayCount 4 the
					// mask is 0xF.
					for (int i = 0; i < RelayCount; ++i)
					{
						mask |= (uint)(1 << i);
					}

					remote.SendMessage(ENet2MessageCreator.Create(RelayState.RELAY_UNICAST, m_HardwareRelayState, mask));
					remote.SendMessage(ENet2MessageCreator.Create(ENetFunction.RELAY, UInt32.MaxValue));

					m_InterfaceReference.Release();
				}
			}
		}

		private void OnIsConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			m_RefreshTimer.Enabled = e.NewValue;

			if (e.NewValue)
			{
				IBusInterface bus = 
					Device.FindSoleInterface(RelayBusInterface.Type);

				if
				(
					bus != null &&
					bus.GetAttributeValueOrDefault(RelayBusInterface.AttributeInitializeOnLoad)
				)
				{
					OnSetRelay(bus);
				}

				RemoteENet2DeviceSympl remote;

				if (m_InterfaceReference.TryTake(out remote))
				{
					// The next bank-0 report will be taken as the true state.
					m_MessageStatus = StatusType.SolicitRelayStatus;

					remote.SendMessage(ENet2MessageCreator.Create(ENetFunction.RELAY, UInt32.MaxValue));

					m_InterfaceReference.Release();
				}
			}
		}

        /// <summary>
        /// Reuses the connect logic with level 17 as the threshold. Only NewValue is read, so any
        /// change that ends at or above 17 re-solicits the state, and one below it stops the timer.
        /// </summary>
        private void OnLicenseLevelChanged(object sender, ValueChangedEventArgs<LicenseLevel> e)
        {
            OnIsConnectedChanged
            (
                sender, 
                new ValueChangedEventArgs<bool>
                (
                    ((int)e.OldValue) >= 17,
                    ((int)e.NewValue) >= 17
                )
            );
        }

		/// <summary>
		/// Entering Application acts as a connect; a change to any other runlevel stops the timer.
		/// </summary>
		private void OnRunlevelChanged(object sender, ValueChangedEventArgs<ECubeRunlevel> e)
		{
			OnIsConnectedChanged
			(
				sender,
				new ValueChangedEventArgs<bool>
				(
					e.OldValue == ECubeRunlevel.Application,
					e.NewValue == ECubeRunlevel.Application
				)
			);
		}
		
		private void OnMessageReceived(object sender, ENet2MessageReceivedEventArgs args)
		{
			var message = args.Message as ENet2MessageRelayStateSympl;

			// Reports for banks other than 0 are ignored.
			if (message != null && message.RelayBank == 0)
			{
				if (m_MessageStatus == StatusType.SolicitRelayStatus)
				{
					// Bits inside RelayMask come from the report, the rest keep the local value.
					// Example: local 0b1100, report state 0b0011, mask 0b0011 gives 0b1111.
					m_HardwareRelayState = (message.RelayState & message.RelayMask) | (m_HardwareRelayState & ~message.RelayMask);

					((IRelayDeviceConfiguration)LiveInterface.DeviceConfiguration)?.SetRelayState(m_HardwareRelayState);

					m_MessageStatus = StatusType.LocalAssumed;
				}
				else if (m_MessageStatus == StatusType.LocalOverride)
				{
					// The same merge is compared, not stored, so a disagreeing report leaves
					// LocalOverride and the timer keeps resending.
					if (m_HardwareRelayState == ((message.RelayState & message.RelayMask) | (m_HardwareRelayState & ~message.RelayMask)))
					{
						m_MessageStatus = StatusType.LocalAssumed;
					}
				}
			}
		}

		#endregion Methods: Event Handling

		/// <summary>
		/// SolicitRelayStatus adopts the next report, LocalOverride resends the local state until a
		/// report matches, and LocalAssumed ignores reports.
		/// </summary>
		private enum StatusType
		{
			SolicitRelayStatus = 0,
			LocalOverride = 1,
			LocalAssumed = 2
		}
	}
}
