/*
 * Keeps the list of panels on a bus reached through the sympl ENet2 link and carries panel data
 * both ways. UpdateBusStatus sends a message built with no arguments, and each association message
 * that then arrives through OnMessageReceived rebuilds the device list and raises the bus-changed
 * event. A connect on the interface starts the same request. WriteEBusData packs every variable
 * into one scheduled frame, with frames spaced by the shared m_LastSent. Incoming unicast reads
 * are passed on as data events only at license level 17 or above.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.EBus;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;

namespace Torverex.Devices
{
	/// <summary>
	/// Panel bus over the sympl link: each association report replaces the whole device list.
	/// </summary>
	internal sealed class EBusDeviceEthernetSympl : EBusInterface
	{
		#region State

		private readonly ILicenseProvider m_LicenseProvider = IoC.Get<ILicenseProvider>();

		private readonly IDisposableReadOnlyReference<ILiveENet2InterfaceSympl> m_InterfaceReference;

		/// <summary>
		/// Current device list; it is replaced on each report rather than edited, which is why
		/// m_Connected has to be rebuilt alongside it.
		/// </summary>
		private List<IEBusDeviceInfo> m_Connecting = new List<IEBusDeviceInfo>();
		private ReadOnlyCollection<IEBusDeviceInfo> m_Connected;
		/// <summary>
		/// Start time of the last scheduled frame in HighResolutionCounter microseconds; it starts
		/// at 0, so the first frame simply goes 20 ms ahead.
		/// </summary>
		private long m_LastSent;
		
		#endregion State

		#region Construction

		public EBusDeviceEthernetSympl(ISystemDevice device, ILiveENet2InterfaceSympl enet2InterfaceSympl)
			: base(device, enet2InterfaceSympl)
		{
			if (enet2InterfaceSympl == null) throw new ArgumentNullException(Strings.InternalError);

			m_InterfaceReference = new DisposableReadOnlyReference<ILiveENet2InterfaceSympl>(enet2InterfaceSympl);
			// The read-only view wraps the current list and is rebuilt each time a report replaces
			// that list.
			m_Connected = m_Connecting.AsReadOnly();

			enet2InterfaceSympl.MessageReceived += OnMessageReceived;
			enet2InterfaceSympl.IsConnectedChanged += OnIsConnectedChanged;
		}

		#endregion Construction

		#region Disposal

		public override void Dispose()
		{
			var i = LiveInterface as ILiveENet2InterfaceSympl;

			if (i != null)
			{
				i.MessageReceived -= OnMessageReceived;
				i.IsConnectedChanged -= OnIsConnectedChanged;
			}
				
			m_InterfaceReference.Dispose();
		}

		#endregion Disposal
		
		#region Methods: IEBusInterface Implementation

		public override void UpdateBusStatus()
		{
			RemoteENet2DeviceSympl remote;

			if (m_InterfaceReference.TryTake(out remote, true))
			{
				remote.SendMessage(ENet2MessageCreator.Create());
				m_InterfaceReference.Release();
			}
		}

		public override ReadOnlyCollection<IEBusDeviceInfo> GetConnectedDevices()
		{
			return m_Connected;
		}

		/// <summary>
		/// Each variable's NetworkVariable goes into the Offset field and Data1 to Data4 fill the
		/// data fields, with the timeslot copied unchanged.
		/// </summary>
		public override void WriteEBusData(bool ignoreProtection, params IEBusPnvData[] variables)
		{
			RemoteENet2DeviceSympl remote;

			if (m_InterfaceReference.TryTake(out remote, ignoreProtection))
			{
				// One entry per variable, in input order; an empty call still schedules an empty
				// frame and moves m_LastSent forward.
				UnicastReadWrite[] urws = new UnicastReadWrite[variables.Length];

				for (int i = 0; i < variables.Length; ++i)
				{
					urws[i] = new UnicastReadWrite
					{
						Timeslot = variables[i].Timeslot,
						Offset = variables[i].NetworkVariable,
						Data = variables[i].Data1,
						Unused1 = variables[i].Data2,
						Unused2 = variables[i].Data3,
						Unused3 = variables[i].Data4
					};
				}
				
				// Same timing as the legacy path: 20 ms ahead, at least 30 ms apart, valid for a
				// 30 ms window.
				long time = HighResolutionCounter.Microseconds + 20000;

				// For example, with the last frame at 1,000,000 and now + 20 ms at 1,010,000, the
				// new frame starts at 1,030,000 instead.
				if (time < m_LastSent + 30000)
				{
					time = m_LastSent + 30000;
				}

				m_LastSent = time;

				// The end of the window is passed before its start.
				remote.ScheduleIfConnected
				(
					ENet2MessageCreator.Create(urws),
					time + 30000,
					time
				);
				
				m_InterfaceReference.Release();
			}
		}

		#endregion Methods: IEBusInterface Implementation

		#region Methods: Event Handling

		/// <summary>
		/// Each message is checked for both types separately, so the two blocks below are
		/// independent.
		/// </summary>
		private void OnMessageReceived(object sender, Contracts.Internal.Enet.Management.EventArgs.ENet2MessageReceivedEventArgs args)
		{
			var associated = args.Message as ENet2MessageAssociated;

			if (associated != null)
			{
				List<IEBusDeviceInfo> newlyConnected = new List<IEBusDeviceInfo>();

				if (associated.Assoc != null)
				{
					for (int i = 0; i < associated.Assoc.Length; ++i)
					{
						var assoc = associated.Assoc[i];

						// Entries with any other status are left out, even a panel that was listed
						// before.
						if (assoc.AssociationStatus == EBusConnectionState.ConnectionAcknowledged ||
						    assoc.AssociationStatus == EBusConnectionState.ConnectionPending)
						{
							IEBusDeviceInfo deviceInfo = null;

							// An existing entry with the same Uid is reused, so callers keep the
							// same device objects across reports.
							for (int j = 0; j < m_Connecting.Count; ++j)
							{
								IEBusDeviceInfo connected = m_Connecting[j];

								if (connected.Uid == assoc.Uid)
								{
									deviceInfo = connected;
									break;
								}
							}

							if (deviceInfo == null)
							{
								deviceInfo = new EBusDeviceInfo
								(
									assoc.Timeslot,
									assoc.Uid,
									assoc.Firmware,
									assoc.MajorVersion,
									assoc.MinorVersion,
									assoc.Revision,
									assoc.AssociationStatus
								);
							}
							else
							{
								// A reused entry gets only its timeslot and state updated; its
								// firmware fields keep the values from the first report.
								deviceInfo.Timeslot = assoc.Timeslot;
								deviceInfo.ConnectionState = assoc.AssociationStatus;
							}

							newlyConnected.Add(deviceInfo);
						}
					}
				}

				// Devices left out of this report drop off; a report with no associations empties
				// the list.
				m_Connecting = newlyConnected;
				// A new wrapper is made, so a collection handed out earlier keeps showing the old
				// list, which is no longer changed.
				m_Connected = m_Connecting.AsReadOnly();
				// Raised on every association report, even when the list came out the same.
				OnBusChanged();
			}

			var unicastRead = args.Message as UnicastRead;

			if (unicastRead != null && (int)m_LicenseProvider.LicenseLevel >= 17)
			{
				// The fields are copied across unchanged, matching the layout WriteEBusData sends.
				OnEBusDataReceived(new EBusDataReceivedEventArgs
				(
					new EBusPnvData
					(
						unicastRead.Timeslot,
						unicastRead.Offset,
						unicastRead.Data,
						unicastRead.Unused1,
						unicastRead.Unused2,
						unicastRead.Unused3
					)
				));
			}
		}

		private void OnIsConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			// Only a switch to connected asks for a new report; a disconnect leaves the device
			// list as it was.
			if (e.NewValue)
			{
				UpdateBusStatus();
			}
		}

		#endregion Methods: Event Handling
	}
}
