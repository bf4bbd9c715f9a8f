/*
 * Finds the devices on a legacy ENet2 EBus link and exchanges panel and output data with them.
 * UpdateBusStatus sends a QUERY. The reply to it starts a CONNECT sweep that asks one index at a
 * time, and each CONNECT reply adds or refreshes an entry in the connected list and decides
 * whether to ask the next index. Devices known before the sweep wait in m_Connecting until a reply
 * confirms them, and those still there when the sweep ends are dropped. WriteEBusData caches
 * per-timeslot panel values and schedules them as one frame, while incoming network-variable
 * messages are raised as EBus data events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.EBus;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;

namespace Torverex.Devices
{
	internal sealed class EBusDeviceENet2Legacy : EBusInterface
	{
		#region State

		private static int s_ReferenceCount = 0;

		/// <summary>
		/// Resolved once at construction; incoming network-variable data is only forwarded while
		/// its level, taken as an int, is at least 17.
		/// </summary>
		private readonly ILicenseProvider m_LicenseProvider = IoC.Get<ILicenseProvider>();

		private readonly IDisposableReadOnlyReference<ILiveENet2InterfaceLegacy> m_InterfaceReference;
		
		/// <summary>
		/// Devices confirmed by CONNECT replies; m_ConnectedReadOnly is a read-only view over this
		/// same list, so callers see later changes.
		/// </summary>
		private readonly List<IEBusDeviceInfo> m_Connected = new List<IEBusDeviceInfo>();
		private readonly ReadOnlyCollection<IEBusDeviceInfo> m_ConnectedReadOnly;
		/// <summary>
		/// Devices held over from before the sweep that no reply has confirmed yet; any still here
		/// when the sweep ends are removed from m_Connected.
		/// </summary>
		private readonly List<IEBusDeviceInfo> m_Connecting = new List<IEBusDeviceInfo>();

		/// <summary>
		/// Index sent in the current CONNECT request; set to 0 on a QUERY reply and never raised
		/// past 31.
		/// </summary>
		private byte m_Index;

		/// <summary>
		/// Last SwitchTrigger and FeedbackAddress values per timeslot 0–7; a frame carries both
		/// values of each touched slot, so writing one resends the cached other.
		/// </summary>
		private readonly uint[] m_PanelSwitches = new uint[8];
		private readonly uint[] m_PanelBus = new uint[8];

		/// <summary>
		/// True when no sweep is under way, both at first and after a sweep ends; UpdateBusStatus
		/// sets it false and the CONNECT handler sets it back.
		/// </summary>
		private bool m_IsFirst = true;
		/// <summary>
		/// Start time of the last scheduled panel frame in HighResolutionCounter microseconds, used
		/// to keep frames at least 30000 apart.
		/// </summary>
		private long m_LastSent;

		#endregion State

		#region Construction

		public EBusDeviceENet2Legacy(ISystemDevice device, ILiveENet2InterfaceLegacy enet2InterfaceLegacy)
			: base(device, enet2InterfaceLegacy)
		{
			if (enet2InterfaceLegacy == null) throw new ArgumentNullException(Strings.InternalError);
			
			m_InterfaceReference = new DisposableReadOnlyReference<ILiveENet2InterfaceLegacy>(enet2InterfaceLegacy);

			m_ConnectedReadOnly = m_Connected.AsReadOnly();

			enet2InterfaceLegacy.ENet2MessageReceived += OnENet2MessageReceived;
			enet2InterfaceLegacy.IsConnectedChanged += OnIsConnectedChanged;
		}

		#endregion Construction

		#region Disposal

		public override void Dispose()
		{
			var i = LiveInterface as ILiveENet2InterfaceLegacy;

			if (i != null)
			{
				i.ENet2MessageReceived -= OnENet2MessageReceived;
				i.IsConnectedChanged -= OnIsConnectedChanged;
			}
				
			m_InterfaceReference.Dispose();
		}

		#endregion Disposal

		#region Methods: IEBusInterface Implementation
		
		public override void UpdateBusStatus()
		{
			// A second call while a sweep is still running discards the whole device list and
			// notifies listeners before starting over.
			if (!m_IsFirst)
			{
				for (int i = 0; i < m_Connecting.Count; ++i)
				{
					m_Connected.Remove(m_Connecting[i]);
				}

				m_Connected.Clear();
				OnBusChanged();
			}

			m_IsFirst = false;

			// Snapshot of the devices known now; each one a reply confirms is taken out, and the
			// rest are dropped when the sweep ends.
			m_Connecting.Clear();
			m_Connecting.AddRange(m_Connected);

			RemoteENet2DeviceLegacy remote;

			// If the reference can't be taken, no QUERY goes out and no sweep starts.
			if (m_InterfaceReference.TryTake(out remote))
			{
				remote.SendMessage
				(
					ENet2MessageCreator.Create(QueryType.QUERY, null)
				);

				m_InterfaceReference.Release();
			}
		}

		public override ReadOnlyCollection<IEBusDeviceInfo> GetConnectedDevices()
		{
			return m_ConnectedReadOnly;
		}

		public override void WriteEBusData(bool ignoreProtection, params IEBusPnvData[] variables)
		{
			// Marks which of the 8 timeslots this call touched; only those slots go into the
			// frame.
			bool[] send = new bool[8];

			for (int i = 0; i < variables.Length; ++i)
			{
				switch(variables[i].NetworkVariable)
				{
					case EBusPnv.SwitchTrigger:
					{
						// Timeslots 8 and above are ignored for both panel variables.
						if (variables[i].Timeslot < 8)
						{
							m_PanelSwitches[variables[i].Timeslot] = variables[i].Data;
							send[variables[i].Timeslot] = true;
						}
					}
					break;
					case EBusPnv.FeedbackAddress:
					{
						if (variables[i].Timeslot < 8)
						{
							m_PanelBus[variables[i].Timeslot] = variables[i].Data;
							send[variables[i].Timeslot] = true;
						}
					}
					break;
				}
			}
			
			RemoteENet2DeviceLegacy remote;

			// ignoreProtection is passed through to TryTake; when the take fails the cached values
			// are still updated but nothing is sent.
			if (m_InterfaceReference.TryTake(out remote, ignoreProtection))
			{
				// Touched slots are packed at the front in ascending timeslot order; entries from
				// index onward stay null.
				GNetworkVariableData[] panel = new GNetworkVariableData[8];
				int index = 0;
				
				for (int i = 0; i < send.Length; ++i)
				{
					if (send[i])
					{
						panel[index] = new GNetworkVariableData
						{
							Reserved = 0x01,
							Timeslot = (byte)i,
							Data0 = m_PanelSwitches[i],
							Data1 = m_PanelBus[i]
						};
						++index;
					}
				}

				// Frames are scheduled 20 ms ahead and at least 30 ms apart; if this slot is
				// less than 30 ms after the last one, the slot moves to 30 ms after it. The message is
				// valid from time until time + 30 ms.
				long time = HighResolutionCounter.Microseconds + 20000;

				// Example: at 1,000,000 µs the slot is 1,020,000; if the last frame started at
				// 1,005,000 it moves to 1,035,000 and the frame is valid until 1,065,000.
				if (m_LastSent + 30000 > time)
				{
					time = m_LastSent + 30000;
				}

				m_LastSent = time;

				remote.ScheduleIfConnected
				(
					ENet2MessageCreator.Create(panel),
					time + 30000,
					time
				);

				// OutputState values are neither cached nor scheduled; each is sent at once as a
				// unicast addressed by its timeslot.
				for (int i = 0; i < variables.Length; ++i)
				{
					if(variables[i].NetworkVariable == EBusPnv.OutputState)
					{
						remote.SendMessage
						(
							ENet2MessageCreator.Create
							(
								ENetFunction.UNICAST,
								(ushort)variables[i].Timeslot,
								variables[i].Data
							)
						);
					}
				}

				m_InterfaceReference.Release();
			}
		}

		#endregion Methods: IEBusInterface Implementation

		#region Methods: Event Handling

		private void OnENet2MessageReceived(object sender, ENet2MessageReceivedEventArgs args)
		{
			ENet2MessageMISC miscMessage = args.Message as ENet2MessageMISC;

			if (miscMessage != null)
			{
				switch (miscMessage.ControllingFunction)
				{

					// The QUERY reply starts the sweep at index 0.
					case QueryType.QUERY:
					{
						m_Index = 0;
						SendConnectRequest();
					}
					break;
					case QueryType.CONNECT:
					{
						// A null response skips the list update and, by the condition below, ends
						// the sweep.
						MECPConnectResponse response = MECPConnectResponse.Create(miscMessage.FunctionData);

						if (response != null)
						{
							if
							(
								response.ConnectionState == EBusConnectionState.ConnectionAcknowledged ||
								response.ConnectionState == EBusConnectionState.ConnectionPending
							)
							{
								IEBusDeviceInfo deviceInfo = null;

								// Matching is by Uid, so a device that replied before keeps its
								// entry and only its timeslot and state are refreshed.
								for (int i = 0; i < m_Connected.Count; ++i)
								{
									IEBusDeviceInfo connected = m_Connected[i];

									if(connected.Uid == response.Uid)
									{
										deviceInfo = connected;
										break;
									}
								}
							
								if(deviceInfo == null)
								{
									deviceInfo = new EBusDeviceInfo
									(
										response.Timeslot,
										response.Uid,
										response.FirmwareStage,
										response.FirmwareMajorVersion,
										response.FirmwareMinorVersion,
										response.FirmwareRevision,
										response.ConnectionState
									);

									m_Connected.Add(deviceInfo);
								}
								else
								{
									deviceInfo.Timeslot = response.Timeslot;
									deviceInfo.ConnectionState = response.ConnectionState;

									// Confirmed, so it survives the end of the sweep.
									m_Connecting.Remove(deviceInfo);
								}
							}
						}

						// The sweep goes on only while a reply is Step1 from a responding device;
						// checking before the increment caps it at indices 0 to 31, 32 requests in
						// all. Any other reply ends it.
						if (response != null && response.LoginStep == LoginStep.Step1 && response.ConnectionState != EBusConnectionState.DeviceNotResponding && m_Index < 31)
						{
							++m_Index;
							SendConnectRequest();
						}
						else
						{
							// Ends the sweep: unconfirmed devices left in m_Connecting are removed
							// and listeners are notified once.
							m_IsFirst = true;

							for (int i = 0; i < m_Connecting.Count; ++i)
							{
								m_Connected.Remove(m_Connecting[i]);
							}

							m_Connecting.Clear();
							OnBusChanged();
						}
					}
					break;
				}
			}

			ENet2MessageNetworkVariableData variableMessage = args.Message as ENet2MessageNetworkVariableData;

			// Data0 is cut to a byte and used as the timeslot, Data1 as the value; Trigger0 and
			// Ack both map to BusAddressA, and other types are ignored.
			if (variableMessage != null && (int)m_LicenseProvider.LicenseLevel >= 17)
			{
				switch (variableMessage.NetworkVariableType)
				{
					case NetworkVariableType.Unicast:
					{
						OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)variableMessage.Data0, EBusPnv.BusAddressB, variableMessage.Data1)));
					}
					break;
	                case NetworkVariableType.Trigger0:
                    case NetworkVariableType.Ack:
	                {
	                    OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)variableMessage.Data0, EBusPnv.BusAddressA, variableMessage.Data1)));
	                }
					break;
					case NetworkVariableType.GlobalTimer:
					{
						OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)variableMessage.Data0, EBusPnv.TimerMilliseconds, variableMessage.Data1)));
					}
					break;
					case NetworkVariableType.TimerTicks:
					{
						OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)variableMessage.Data0, EBusPnv.TimerTicks, variableMessage.Data1)));
					}
					break;
					case NetworkVariableType.Offset:
					{
						OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)variableMessage.Data0, EBusPnv.Offset, variableMessage.Data1)));
					}
					break;
				}
			}
		}

		private void OnIsConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			// Only a change to connected starts a new sweep; a disconnect leaves both lists as
			// they are.
			if (e.NewValue)
			{
				UpdateBusStatus();
			}
		}
		
		#endregion Methods: Event Handling

		#region Methods: Other

		private void SendConnectRequest()
		{
			RemoteENet2DeviceLegacy remote;

			// Passes true as TryTake's second argument, as WriteEBusData does when
			// ignoreProtection is set.
			if (m_InterfaceReference.TryTake(out remote, true))
			{
				remote.SendMessage
				(
					ENet2MessageCreator.Create
					(
						QueryType.CONNECT,
						new byte[] {m_Index}
					)
				);

				m_InterfaceReference.Release();
			}
		}
		
		#endregion Methods: Other
	}
}
