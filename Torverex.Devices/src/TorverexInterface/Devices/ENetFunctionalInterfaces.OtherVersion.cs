/*
 * Provides relay, EBus and DMX functional interfaces over two kinds of ENet2 live interface
 * (legacy and Sympl) and an ENet1 live interface, plus a table of properties for each device type.
 * The relay and EBus classes hook events of their live interface in the constructor and unhook
 * them in Dispose. Every message they send is made while holding a lock object built on that live
 * interface, taken with GetDevice and given back with Release. In the relay classes, connection,
 * license-level and runlevel changes all pass through OnConnectedChanged, which can run Initialize
 * on the device's relay bus interface. The relay classes keep a 32-bit relay mask, the EBus
 * classes keep a list of bus devices built from status replies, and the DMX class schedules one
 * staggered frame per port.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration.Accessors;
namespace TorverexInterface.Devices
{
	#region Using Directives

	using System; 
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	using Torverex.Base;
	using Torverex.Base.Protection;
	using Torverex.Base.Utils;
	using Torverex.Devices.Configuration;
	using Torverex.Devices.DeviceManagement;
	using Torverex.Devices.ENet.Management;
	using Torverex.Devices.ENet.Protocol;
	using Torverex.Devices.Interfaces;
	using Torverex.Devices.Interfaces.EBus;
	using Torverex.Devices.Interfaces.Protocols.ENet.Management;
	using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
	using Torverex.Devices.Interfaces.Rdm;
	using Torverex.Devices.Interfaces.Relay.Topology;

	#endregion

	/// <summary>
	/// Keeps the relay mask only locally in _isRelaying. It starts at zero and changes only through
	/// SetHardwareRelays, which sends it whole to the device; nothing received from the device
	/// updates it, so GetHardwareRelayState reports what was last written, not what the device
	/// reports.
	/// </summary>
	internal sealed class LegacyENet2RelayInterface : ENetRelayInterface
	{
		private readonly NDA _relayLock;
		private uint _isRelaying;
		private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();

		public LegacyENet2RelayInterface(ISystemDevice device, LiveENet2InterfaceLegacy liveInterface)
			: base(device, liveInterface)
		{
			if (liveInterface == null)
				throw new ArgumentNullException("liveInterface");

			// The lock wraps the same live interface passed to the base. Every send below must be
			// followed by Release, and Dispose disposes the lock last, after the handlers are
			// detached.
			_relayLock = new NDA(liveInterface);

			// Connection, runlevel and license events all end in OnConnectedChanged, so any of
			// them reaching its "on" value can run Initialize.
			liveInterface.IsConnectedChanged += OnConnectedChanged;
			_relayLock.DeviceInfoReceived += OnDeviceInfoReceived;

			_protectionService.CurrentLicenseLevelChanged += OnLicenseLevelChanged;
		}

		public override void Dispose()
		{
			_relayLock.DeviceInfoReceived -= OnDeviceInfoReceived;

			_protectionService.CurrentLicenseLevelChanged -= OnLicenseLevelChanged;

			// LiveInterface is the object handed to the base constructor; the as-cast with a null
			// check lets Dispose finish even when it is not the expected type.
			var liveInterface = LiveInterface as LiveENet2InterfaceLegacy;
			if (liveInterface != null)
			{
				liveInterface.IsConnectedChanged -= OnConnectedChanged;
			}

			_relayLock.Dispose();
		}

		public override uint GetHardwareRelayState()
			=> _isRelaying;

		public override void SetHardwareRelays(uint bitmask, uint state)
		{
			// When the lock cannot be taken, nothing changes: the local mask keeps its old bits
			// and no message is sent.
			if (_relayLock.GetDevice(out RemoteENet2DeviceLegacy remote, false) == LockResult.Success)
			{
				// Only bits set in bitmask change; the rest keep their value, the same as (old &
				// ~bitmask) | (state & bitmask). For example, old 0b0011 with bitmask 0b0110 and
				// state 0b0100 clears bit 1 and sets bit 2, giving 0b0101.
				for(int i = 0; i < 32; ++i)
				{
					if(0 != (bitmask & (1u << i)))
					{
						if(0 != (state & (1u << i)))
						{
							_isRelaying |= 1u << i;
						}
						else
						{
							_isRelaying &= ~(1u << i);
						}
					}
				}

				// The message carries the full packed mask, not just the changed bits, so every
				// write restates all 32 relays.
				ENet1FunctionSetRelaysTorverex func = new ENet1FunctionSetRelaysTorverex();

				func.FunctionIndex     = 0;
				func.FunctionParameter = 1;
				func.Flags             = 0;
				func.PackedRelays      = _isRelaying;
				
				remote.SendMessage(ENet2MessageCreator.Create(NZA.D, func.Encode()), null);
				_relayLock.Release();
			}
		}

		/// <summary>
		/// Runs Initialize with the sole relay bus interface only when the new value is true and
		/// that interface has its initialize-on-load attribute set; a false value does nothing
		/// here.
		/// </summary>
		private void OnConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			if (e.NewValue)
			{
				var busInterface = Device.FindSoleInterface(RelayBusInterface.Type);
				if (busInterface != null && busInterface.GetAttributeValueOrDefault<bool>(RelayBusInterface.AttributeInitializeOnLoad))
				{
					Initialize(busInterface);
				}
			}
		}

		/// <summary>
		/// Turns a license change into a bool change against RequiredLicenseLevel. Any change whose
		/// new level is at or above it, for example 18 to 19, counts as true and runs the
		/// initialize path again.
		/// </summary>
		private void OnLicenseLevelChanged(object sender, ValueChangedEventArgs<Torverex.Base.Protection.LicenseLevel> e)
		{
			OnConnectedChanged(sender, new ValueChangedEventArgs<bool>((int)e.OldValue >= RequiredLicenseLevel, 
																	   (int)e.NewValue >= RequiredLicenseLevel));
		}

		/// <summary>
		/// Only the Application runlevel counts as connected; leaving it passes false, which does
		/// nothing here.
		/// </summary>
		private void OnDeviceInfoReceived(object sender, ValueChangedEventArgs<ENetDeviceInfoButlerXtRunlevel> e)
		{
			OnConnectedChanged(sender, new ValueChangedEventArgs<bool>(e.OldValue == ENetDeviceInfoButlerXtRunlevel.Application, 
																	   e.NewValue == ENetDeviceInfoButlerXtRunlevel.Application));
		}
	}

	/// <summary>
	/// Keeps a cached relay mask that is checked against state messages from the device.
	/// _relayState and a timer resend the cache after each write until the device reports matching
	/// bits.
	/// </summary>
	internal sealed class SymplENet2RelayInterface : ENetRelayInterface
	{
		private readonly HWA _relayLock;
		private uint _relayCached;
		/// <summary>
		/// Starts as Requested, the enum's first member, so a state message that arrives before any
		/// connect is already adopted into the cache.
		/// </summary>
		private ERelayState _relayState;
		private readonly System.Timers.Timer _refreshTimer;
		private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();

		public SymplENet2RelayInterface(ISystemDevice device, LiveENet2InterfaceSympl liveInterface)
			: base(device, liveInterface)
		{
			if (liveInterface == null)
				throw new ArgumentNullException("liveInterface");
			
			_relayLock     = new HWA(liveInterface);
			
			liveInterface.MessageReceived += OnECube2MessageReceived;
			liveInterface.IsConnectedChanged += OnConnectedChanged;
			_relayLock.DeviceInfoReceived += OnDeviceInfoReceived;
			
			_protectionService.CurrentLicenseLevelChanged += OnLicenseLevelChanged;

			// The interval is in milliseconds. The timer runs only while OnConnectedChanged has
			// enabled it, and OnRefreshRelay does work only in the Unverified state.
			_refreshTimer = new System.Timers.Timer(500);
			_refreshTimer.Elapsed += OnRefreshRelay;
		}

		public override void Dispose()
		{
			_refreshTimer.Dispose();
			
			_relayLock.DeviceInfoReceived -= OnDeviceInfoReceived;

			_protectionService.CurrentLicenseLevelChanged -= OnLicenseLevelChanged;

			var liveInterface = LiveInterface as LiveENet2InterfaceSympl;
			if (liveInterface != null)
			{
				liveInterface.MessageReceived -= OnECube2MessageReceived;
				liveInterface.IsConnectedChanged -= OnConnectedChanged;
			}

			_relayLock.Dispose();
		}

		public override uint GetHardwareRelayState()
			=> _relayCached;

		/// <summary>
		/// The bit merge works as in the legacy class. If the lock fails, the cache, the state and
		/// the device are all left as they were.
		/// </summary>
		public override void SetHardwareRelays(uint bitmask, uint state)
		{
			if (_relayLock.GetDevice(out RemoteENet2DeviceSympl remote, false) == LockResult.Success)
			{
				for(int i = 0; i < 32; ++i)
				{
					if(0 != (bitmask & (1u << i)))
					{
						if(0 != (state & (1u << i)))
						{
							_relayCached |= 1u << i;
						}
						else
						{
							_relayCached &= ~(1u << i);
						}
					}
				}
				
				((JNA)(object)LiveInterface.DeviceConfiguration).H(_relayCached);

				// Unverified makes the 500 ms timer resend the cache until OnECube2MessageReceived
				// sees a state message that matches it.
				_relayState = ERelayState.Unverified;

				// The first message carries only the caller's state and bitmask, not the whole
				// cache; the second is the uint.MaxValue form that OnConnectedChanged also sends
				// on its own.
				remote.SendMessage((ENetECube)ENet2MessageCreator.CreateTorveRex(0u, state, bitmask), null);
				remote.SendMessage((ENetECube)ENet2MessageCreator.CreateTorveRex(0u, uint.MaxValue), null);
				_relayLock.Release();
			}
		}

		private void OnRefreshRelay(object sender, System.Timers.ElapsedEventArgs e)
		{
			// A failed lock simply waits for the next tick; the state stays Unverified.
			if (_relayState == ERelayState.Unverified && _relayLock.GetDevice(out RemoteENet2DeviceSympl remote, false) == LockResult.Success)
			{
				// Sets the low RelayCount bits, so with RelayCount 8 the mask is 0xFF and the
				// whole cache for those relays is resent.
				uint allFlags = 0u;
				for(int i = 0; i < RelayCount; ++i)
					allFlags |= (1u << i);

				remote.SendMessage((ENetECube)ENet2MessageCreator.CreateTorveRex(0u, _relayCached, allFlags), null);
				remote.SendMessage((ENetECube)ENet2MessageCreator.CreateTorveRex(0u, uint.MaxValue), null);
				_relayLock.Release();
			}
		}

		private void OnConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			// The timer follows the bool, so a false value from a disconnect, a license drop or a
			// runlevel change stops the resends.
			_refreshTimer.Enabled = e.NewValue;
			
			if (e.NewValue)
			{
				var busInterface = Device.FindSoleInterface(RelayBusInterface.Type);
				if (busInterface != null && busInterface.GetAttributeValueOrDefault<bool>(RelayBusInterface.AttributeInitializeOnLoad))
				{
					Initialize(busInterface);
				}

				if (_relayLock.GetDevice(out RemoteENet2DeviceSympl remote, false) == LockResult.Success)
				{
					// Requested makes the next state message with zero flags overwrite the cache
					// rather than only confirm it.
					_relayState = ERelayState.Requested;
					remote.SendMessage((ENetECube)ENet2MessageCreator.CreateTorveRex(0u, uint.MaxValue), null);

					_relayLock.Release();
				}
			}
		}

		private void OnLicenseLevelChanged(object sender, ValueChangedEventArgs<Torverex.Base.Protection.LicenseLevel> e)
		{
			OnConnectedChanged(sender, new ValueChangedEventArgs<bool>((int)e.OldValue >= RequiredLicenseLevel, 
																	   (int)e.NewValue >= RequiredLicenseLevel));
		}

		private void OnDeviceInfoReceived(object sender, ValueChangedEventArgs<ECubeRunlevel> e)
		{
			OnConnectedChanged(sender, new ValueChangedEventArgs<bool>(e.OldValue == ECubeRunlevel.Application, 
																	   e.NewValue == ECubeRunlevel.Application));
		}

		/// <summary>
		/// Only ENet4MessageState with Flags 0 is used. Bits inside Mask come from Data and the
		/// rest keep the cached value: cache 0b1100, Mask 0b0011 and Data 0b0001 give 0b1101. In
		/// Requested the result replaces the cache and the state becomes Verified; in Unverified
		/// the cache is left alone and the state becomes Verified only if the merged value equals
		/// it; in Verified the message is ignored.
		/// </summary>
		private void OnECube2MessageReceived(object sender, ENet2MessageReceivedEventArgs e)
		{
			if (e.Message is ENet4MessageState state && state.Flags == 0u)
			{
				if (_relayState == ERelayState.Requested)
				{
					_relayCached = (state.Data & state.Mask) | (_relayCached & ~state.Mask);
					((JNA)(object)LiveInterface.DeviceConfiguration).H(_relayCached);
					_relayState = ERelayState.Verified;
				}
				else if(_relayState == ERelayState.Unverified)
				{
					if((_relayCached == ((state.Data & state.Mask) | (_relayCached & ~state.Mask))))
					{
						_relayState = ERelayState.Verified;
					}
				}
			}
		}

		/// <summary>
		/// Requested waits to adopt the device's bits, Unverified waits for them to match a write,
		/// and Verified needs nothing further.
		/// </summary>
		private enum ERelayState
		{
			Requested,
			Unverified,
			Verified
		}
	}

	/// <summary>
	/// Base for both relay classes; it makes each of them supply Dispose and gives them the license
	/// threshold.
	/// </summary>
	internal abstract class ENetRelayInterface : OUA, BWA, IFunctionalInterface, IDisposable
	{
		/// <summary>
		/// Compared with the license level cast to int; a level at or above it counts as licensed.
		/// </summary>
		protected const int RequiredLicenseLevel = 17;

		public abstract void Dispose();
		protected ENetRelayInterface(ISystemDevice device, LiveDevice liveDevice)
			: base(device, liveDevice)
		{
		}
	}

	/// <summary>
	/// Finds bus devices by querying one timeslot at a time. _connectedDevices is edited in place,
	/// so the read-only view from GetConnectedDevices always shows the current list.
	/// </summary>
	internal sealed class LegacyENet2EBusInterface : ENetEBusInterface
	{
		private readonly NDA _busLock;

		private readonly List<EBusDeviceInfo> _connectedDevices = new List<EBusDeviceInfo>();
		private readonly ReadOnlyCollection<EBusDeviceInfo> _connectedDevicesView;
		/// <summary>
		/// Devices not yet seen in the running scan. Each one seen again is taken out, and those
		/// still here when the scan ends are removed from _connectedDevices.
		/// </summary>
		private readonly List<EBusDeviceInfo> _pendingRemoval = new List<EBusDeviceInfo>();

		/// <summary>
		/// The timeslot asked for next; a scan asks for 0 and goes no higher than 31.
		/// </summary>
		private byte _nextQueryTimeslot;

		/// <summary>
		/// Last LED values for timeslots 0 to 7, kept between calls so a write resends both values
		/// of a timeslot even when only one changed.
		/// </summary>
		private readonly uint[] _ledStates = new uint[8];
		private readonly uint[] _ledSpecial = new uint[8];

		/// <summary>
		/// True while no scan is open. It starts true and is set again when a scan ends;
		/// UpdateBusStatus reads it to tell whether the previous scan was left unfinished.
		/// </summary>
		private bool _forceClearList = true;
		/// <summary>
		/// Output time of the last scheduled EBus write, which keeps writes at least 30000 apart.
		/// </summary>
		private long _nextOutputTime;
		private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();

		public LegacyENet2EBusInterface(ISystemDevice device, LiveENet2InterfaceLegacy liveInterface)
			: base(device, liveInterface)
		{
			if (liveInterface == null)
				throw new ArgumentNullException("liveInterface");

			_busLock = new NDA(liveInterface);
			_connectedDevicesView = _connectedDevices.AsReadOnly();
			
			liveInterface.ENet2MessageReceived += OnENet2MessageReceived;
			liveInterface.IsConnectedChanged   += OnConnectedChanged;
		}

		public override void Dispose()
		{
			var liveInterface = LiveInterface as LiveENet2InterfaceLegacy;
			if (liveInterface != null)
			{
				liveInterface.ENet2MessageReceived -= OnENet2MessageReceived;
				liveInterface.IsConnectedChanged -= OnConnectedChanged;
			}
			_busLock.Dispose();
		}

		public override void UpdateBusStatus()
		{
			// A still-open scan empties the list and raises BusChanged before starting over. Then
			// every known device is marked pending removal and the start message goes out; the
			// NZA.U reply in OnENet2MessageReceived continues the scan. If the lock fails, no scan
			// starts.
			if (!_forceClearList)
			{
				for (int i = 0; i < _pendingRemoval.Count; ++i)
					_connectedDevices.Remove(_pendingRemoval[i]);

				_connectedDevices.Clear();

				OnBusChanged();
			}
			
			_forceClearList = false;

			_pendingRemoval.Clear();
			_pendingRemoval.AddRange(_connectedDevices);

			if (_busLock.GetDevice(out RemoteENet2DeviceLegacy remote, false) == LockResult.Success)
			{
				remote.SendMessage(ENet2MessageCreator.Create(NZA.U, (byte[])null), null);
				_busLock.Release();
			}
		}

		public override ReadOnlyCollection<EBusDeviceInfo> GetConnectedDevices()
			=> _connectedDevicesView;

		public override void WriteEBusData(bool ignoreProtection, params EBusPnvData[] variables)
		{
			// Only timeslots touched by this call are resent; a timeslot of 8 or above, or another
			// variable kind, leaves the LED arrays alone.
			var dirtyTimeslot = new bool[8];
			
			for (int i = 0; i < variables.Length; ++i)
			{
				switch (variables[i].NetworkVariable)
				{
				    case Torverex.Devices.ENet.Protocol.EBusPnv.LedState:
				        if (variables[i].Timeslot < 8)
				        {
				            _ledStates[variables[i].Timeslot] = variables[i].Data;
				            dirtyTimeslot[variables[i].Timeslot] = true;
				        }
				        break;

				    case Torverex.Devices.ENet.Protocol.EBusPnv.LedSpecial:
				        if (variables[i].Timeslot < 8)
				        {
				            _ledSpecial[variables[i].Timeslot] = variables[i].Data;
				            dirtyTimeslot[variables[i].Timeslot] = true;
				        }
				        break;
				}
			}

			// The LED values were stored before the lock is tried, so a failed lock still keeps
			// them and the next successful write sends them.
			if (_busLock.GetDevice(out RemoteENet2DeviceLegacy remote, ignoreProtection) == LockResult.Success)
			{
				// Dirty timeslots fill the array from index 0 in ascending order; entries from
				// chunksUsed onward stay null.
				ENetGlobalEBusData[] dataMessageChunks = new ENetGlobalEBusData[8];
				int chunksUsed = 0;
				for (int i = 0; i < 8; ++i)
				{
					if (dirtyTimeslot[i])
					{
						dataMessageChunks[chunksUsed] = new ENetGlobalEBusData
						{
							H = 1,
							Timeslot = (byte)i,
							LedState = _ledStates[i],
							LedSpecial = _ledSpecial[i]
						};
						chunksUsed++;
					}
				}
				
				// Output is scheduled at least 20 ms ahead. If that is less than 30 ms after the
				// previous output, it goes 30 ms after the previous one instead. For example, a
				// counter of 1,000,000 gives 1,020,000, and a previous value of 1,010,000 moves it
				// to 1,040,000.
				var outputTime = Torverex.Base.Utils.HighResolutionCounter.MicrosValue + 20000;
				if (_nextOutputTime + 30000 > outputTime)
					outputTime = _nextOutputTime + 30000;

				_nextOutputTime = outputTime;
				remote.ScheduleIfConnected(ENet2MessageCreator.Create(dataMessageChunks), 
					outputTime + 30000, outputTime, null);
				// ConfigIn variables are not buffered: each is sent at once as its own
				// pass-through message, after the LED write is scheduled.
				for (int i = 0; i < variables.Length; ++i)
				{
					if (variables[i].NetworkVariable == Torverex.Devices.ENet.Protocol.EBusPnv.ConfigIn)
					{
						remote.SendMessage(ENet2MessageCreator.CreateTorveRexPass((YVA)7, (ushort)variables[i].Timeslot, variables[i].Data), null);
					}
				}
				_busLock.Release();
			}
		}

		private void OnENet2MessageReceived(object sender, ENet2MessageReceivedEventArgs e)
		{
			// The two checks are independent: a batch status drives the scan, and a pass-through
			// response becomes an EBusDataReceived event.
			ENet1MessageBatchEBusStatus batchStatus = e.Message as ENet1MessageBatchEBusStatus;
			if (batchStatus != null)
			{
				switch (batchStatus.Type)
				{
				case NZA.U:
					// The reply to the start message begins the scan at timeslot 0.
					_nextQueryTimeslot = 0;
					SendGlobalBusRequestNext();
					break;
					
				case NZA.T:
					ENetEBusStatus status = ENetEBusStatus.Decode(batchStatus.Value);
					if (status != null)
					{
						if (status.Status == Torverex.Devices.ENet.Protocol.EBusConnectionState.New || status.Status == Torverex.Devices.ENet.Protocol.EBusConnectionState.Established)
						{
							// Known devices are matched by Uid against the status's UptimeSeconds.
							// A match is updated in place and kept; otherwise a new entry is
							// added. Statuses other than New or Established add nothing and leave
							// the device pending removal.
							EBusDeviceInfo info = null;
							for (int i = 0; i < _connectedDevices.Count; ++i)
							{
								var checkInfo = _connectedDevices[i];
								if (checkInfo.Uid == status.UptimeSeconds)
								{
									info = checkInfo;
									break;
								}
							}

							if (info == null)
							{
								info = new EBusDeviceInfo(status.Timeslot, status.UptimeSeconds, status.FirmwareMajor, status.FirmwareMinor, status.BuildMajor, status.BuildMinor, status.Status);
								_connectedDevices.Add(info);
							}
							else
							{
								info.Timeslot = status.Timeslot;
								info.ConnectionState = status.Status;
								_pendingRemoval.Remove(info);
							}
						}
					}

					// The scan goes on while the status asks for more, is not Locked and the
					// timeslot is below 31. The reply for timeslot 31, a null decode or any other
					// stop ends the scan, drops every device still pending and raises BusChanged.
					if (status != null && status.RequestMore == ALA.H && status.Status != Torverex.Devices.ENet.Protocol.EBusConnectionState.Locked && _nextQueryTimeslot < 31)
					{
						_nextQueryTimeslot++;
						SendGlobalBusRequestNext();
					}
					else
					{
						_forceClearList = true;

						for (int i = 0; i < _pendingRemoval.Count; ++i)
							_connectedDevices.Remove(_pendingRemoval[i]);

						_pendingRemoval.Clear();
						OnBusChanged();
					}
					break;
				}
			}

			FVA response = e.Message as FVA;
			// Pass-through data is reported only at or above the license threshold. Each listed
			// response kind maps to a fixed EBusPnv value, F and (YVA)9 share one, and other kinds
			// are dropped.
			if (response != null && (int)_protectionService.LicenseLevel >= RequiredLicenseLevel)
			{
				switch (response.H)
				{
				case YVA.H:
					OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)response.axk, (Torverex.Devices.ENet.Protocol.EBusPnv)10, response.axl)));
					break;

				case YVA.E:
					OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)response.axk, (Torverex.Devices.ENet.Protocol.EBusPnv)11, response.axl)));
					break;

				case YVA.F:
				case (YVA)9:
					OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)response.axk, (Torverex.Devices.ENet.Protocol.EBusPnv)9, response.axl)));
					break;

				case YVA.Q:
					OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)response.axk, (Torverex.Devices.ENet.Protocol.EBusPnv)8, response.axl)));
					break;

				case YVA.U:
					OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData((byte)response.axk, (Torverex.Devices.ENet.Protocol.EBusPnv)12, response.axl)));
					break;
				}
			}
		}

		/// <summary>
		/// Each change to connected starts a fresh scan.
		/// </summary>
		private void OnConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			if (e.NewValue)
			{
				UpdateBusStatus();
			}
		}

		/// <summary>
		/// Asks for the status of _nextQueryTimeslot, with the lock flag set to true. If the lock
		/// fails, no request goes out and the scan stays open until UpdateBusStatus runs again.
		/// </summary>
		private void SendGlobalBusRequestNext()
		{
			if (_busLock.GetDevice(out RemoteENet2DeviceLegacy remote, true) == LockResult.Success)
			{
				remote.SendMessage(ENet2MessageCreator.Create(NZA.T, new byte[] { _nextQueryTimeslot }), null);
				_busLock.Release();
			}
		}
	}

	/// <summary>
	/// Gets every bus device from one query response instead of a timeslot scan.
	/// </summary>
	internal sealed class SymplENet2EBusInterface : ENetEBusInterface
	{
		private readonly HWA _busLock;
		/// <summary>
		/// Replaced wholesale on each query response, so a collection obtained earlier from
		/// GetConnectedDevices keeps showing the old list.
		/// </summary>
		private ReadOnlyCollection<EBusDeviceInfo> _connectedDevices;
		private long _nextOutputTime;
		private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();
		private List<EBusDeviceInfo> _connectedDevicesCurrent = new List<EBusDeviceInfo>();

		public SymplENet2EBusInterface(ISystemDevice device, LiveENet2InterfaceSympl liveInterface)
			: base(device, liveInterface)
		{
			if (liveInterface == null)
				throw new ArgumentNullException("liveInterface");

			_busLock = new HWA(liveInterface);
			_connectedDevices = _connectedDevicesCurrent.AsReadOnly();

			liveInterface.MessageReceived += OnMessageReceived;
			liveInterface.IsConnectedChanged   += OnConnectedChanged;
		}

		public override void Dispose()
		{
			var liveInterface = LiveInterface as LiveENet2InterfaceSympl;
			if (liveInterface != null)
			{
				liveInterface.MessageReceived -= OnMessageReceived;
				liveInterface.IsConnectedChanged-= OnConnectedChanged;
			}

			_busLock.Dispose();
		}

		public override void UpdateBusStatus()
		{
			// Sends one query; OnMessageReceived rebuilds the list from the reply.
			if (_busLock.GetDevice(out RemoteENet2DeviceSympl remote, true) == LockResult.Success)
			{
				remote.SendMessage((ENetECube)ENet2MessageCreator.CreateTorveRexSymphonyBusQueryRequest(), null);
				_busLock.Release();
			}
		}

		public override ReadOnlyCollection<EBusDeviceInfo> GetConnectedDevices()
			=> _connectedDevices;

		public override void WriteEBusData(bool ignoreProtection, params EBusPnvData[] variables)
		{
			// Nothing is stored between calls: each variable becomes one chunk in call order, and
			// if the lock fails the data is not sent.
			if (_busLock.GetDevice(out RemoteENet2DeviceSympl remote, ignoreProtection) == LockResult.Success)
			{
				ENetECubeSymphonyEbusData[] chunks = new ENetECubeSymphonyEbusData[variables.Length];
				for (int i = 0; i < variables.Length; ++i)
				{
					chunks[i] = new ENetECubeSymphonyEbusData
					{
						ChunkIndex = variables[i].Timeslot,
						VariableNumber = variables[i].NetworkVariable,
						Data = variables[i].Data1,
						Data2 = variables[i].Data2,
						Data3 = variables[i].Data3,
						Data4 = variables[i].Data4
					};
				}

				// Uses the same spacing rule as the legacy WriteEBusData.
				var outputTime = Torverex.Base.Utils.HighResolutionCounter.MicrosValue + 20000;
				if (_nextOutputTime + 30000 > outputTime)
					outputTime = _nextOutputTime + 30000;

				_nextOutputTime = outputTime;
				remote.Schedule((ENetECube)ENet2MessageCreator.Create(chunks), outputTime + 30000, outputTime, null);
				_busLock.Release();
			}
		}

		private void OnMessageReceived(object sender, ENet2MessageReceivedEventArgs e)
		{
			ENetECubeSymphonyBusQueryResponse queryResponse = e.Message as ENetECubeSymphonyBusQueryResponse;
			if (queryResponse != null)
			{
				// Builds a new list. Devices in New or Established state are kept, reusing an
				// existing EBusDeviceInfo with the same Uid so references held elsewhere see the
				// updated timeslot and state. All others are dropped, every device is dropped when
				// DeviceStatus is null, and BusChanged is raised even when nothing changed.
				var status = new List<EBusDeviceInfo>();
				if (queryResponse.DeviceStatus != null)
				{
					for (int i = 0; i < queryResponse.DeviceStatus.Length; ++i)
					{
						ENetECubeSymphonyEBusDeviceStatus devStatus = queryResponse.DeviceStatus[i];
						if (devStatus.Status == Torverex.Devices.ENet.Protocol.EBusConnectionState.New || devStatus.Status == Torverex.Devices.ENet.Protocol.EBusConnectionState.Established)
						{
							EBusDeviceInfo info = null;
							for (int j = 0; j < _connectedDevicesCurrent.Count; ++j)
							{
								var checkInfo = _connectedDevicesCurrent[j];
								if (checkInfo.Uid == devStatus.DeviceUid)
								{
									info = checkInfo;
									break;
								}
							}

							if (info == null)
							{
								info = new EBusDeviceInfo(devStatus.Timeslot, devStatus.DeviceUid, devStatus.FirmwareMajor, 
									devStatus.FirmwareMinor, devStatus.BuildMajor, devStatus.BuildMinor, devStatus.Status);
							}
							else
							{
								info.Timeslot = devStatus.Timeslot;
								info.ConnectionState = devStatus.Status;
							}

							status.Add(info);
						}
					}
				}

				_connectedDevicesCurrent = status;
				_connectedDevices = _connectedDevicesCurrent.AsReadOnly();
				OnBusChanged();
			}

			MJA passThrough = e.Message as MJA;
			// Pass-through messages become EBusDataReceived events only at or above the license
			// threshold.
			if (passThrough != null && (int)_protectionService.LicenseLevel >= RequiredLicenseLevel)
			{
				OnEBusDataReceived(new EBusDataReceivedEventArgs(new EBusPnvData(passThrough.aum, passThrough.aun, passThrough.E, passThrough.I, passThrough.K, passThrough.F)));
			}
		}

		private void OnConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			if (e.NewValue)
			{
				UpdateBusStatus();
			}
		}
	}

	internal abstract class ENetEBusInterface : EBusInterface, BWA, IFunctionalInterface, IDisposable
	{
		protected const int RequiredLicenseLevel = 17;

		public abstract void Dispose();
		protected ENetEBusInterface(ISystemDevice device, LiveDevice liveDevice)
			: base(device, liveDevice)
		{
		}
	}

	internal sealed class ENet1DmxInterface : RWA
	{
		/// <summary>
		/// One 512-byte buffer per port, all zero until SetDefaultDmxData runs; it is used for any
		/// port whose mapped data is missing.
		/// </summary>
		private readonly byte[][] _dmxDefaults;
		private readonly ENet1DeviceLock _remoteLock;
		private long _lastOutputTime;
		private readonly Torverex.Devices.Rdm.Structs.RdmUniqueId _uid;

		public ENet1DmxInterface(ISystemDevice device, LiveENet1Interface liveInterface, SympholightRdmManager rdmManager)
			: base(device, liveInterface, rdmManager)
		{
			_remoteLock = new ENet1DeviceLock(liveInterface);

			_uid = new Torverex.Devices.Rdm.Structs.RdmUniqueId((ushort)0x453A);

			_dmxDefaults = new byte[NumPorts][];
			for (int x = 0; x < _dmxDefaults.Length; ++x)
			{
				_dmxDefaults[x] = new byte[512];
			}
		}

		protected override void OnDispose()
			=> _remoteLock.Dispose();
		public override Torverex.Devices.Rdm.Structs.RdmUniqueId UniqueId
			=> _uid;
		/// <summary>
		/// Copies as much as fits. A null argument or null port entries are skipped, extra ports
		/// are ignored, and a 100-byte array overwrites only the first 100 bytes, leaving the rest
		/// as they were.
		/// </summary>
		public override void SetDefaultDmxData(byte[][] dmxData)
		{
			if (dmxData == null)
				return;
			for(int i = 0, numPorts = Math.Min(dmxData.Length, _dmxDefaults.Length); i < numPorts; ++i)
			{
				if (dmxData[i] != null)
					Buffer.BlockCopy(dmxData[i], 0, _dmxDefaults[i], 0, Math.Min(dmxData[i].Length, _dmxDefaults[i].Length));
			}
		}

		public override bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping)
		{
			const long OVERHEAD = 4500;
			const long MAX_WRITE_WAIT = 500;
			const long PER_PORT_OVERHEAD = 3500;
			const long ENET_DMX_WRITE_TIMING_MICROS = 1000;

			// Calls closer than 28571 to the last accepted output time are dropped but still
			// return true. _lastOutputTime is set before the mapping check, so a call rejected for
			// a bad mapping still counts.
			if (outputTime - _lastOutputTime < 28571)
				return true;

			_lastOutputTime = outputTime;

			var printouts = NumPorts;
			if (portMapping.Length != printouts)
				return false;

			var remote = _remoteLock.GetDevice();
			if (remote != null)
			{
				try
				{
					if (remote.IsConnected)
					{
						// Ports are staggered so that the last one lands OVERHEAD + MAX_WRITE_WAIT
						// before outputTime. With 4 ports the times are outputTime minus 15500,
						// 12000, 8500 and 5000, and each write window opens 1000 earlier.
						long outputTimeCurrent = outputTime - OVERHEAD - MAX_WRITE_WAIT - (PER_PORT_OVERHEAD * (printouts - 1));

						for (int i = 0; i < printouts; ++i)
						{
							// Get the port DMX data.
							byte[] portDmx = null;
							// A negative or out-of-range mapping falls back to the port's default
							// data and start byte 0.
							int portDataIndex = portMapping[i];
							if (portDataIndex >= 0 && portDataIndex < dmxData.Length)
								portDmx = dmxData[portDataIndex];

							// Fall back to the default DMX if applicable.
							if (portDmx == null)
								portDmx = _dmxDefaults[i];

							// Get the start byte.
							byte currentStartByte = 0;
							if (portDataIndex >= 0 && portDataIndex < startBytes.Length)
								currentStartByte = startBytes[portDataIndex];
							
							// Send the packet.
							remote.ScheduleDmx(i, currentStartByte, portDmx, outputTimeCurrent - ENET_DMX_WRITE_TIMING_MICROS, 
								outputTimeCurrent, (byte)(frameId & 0xFF));

							outputTimeCurrent += PER_PORT_OVERHEAD;
						}

						return true;
					}
				}
				finally
				{
					// Release runs whenever GetDevice returned a device, including the
					// not-connected path, which then returns false.
					_remoteLock.Release();
				}
			}

			return false;
		}

		public override void F(OXA request)
		{
		}

		public override void UpdateFromBusInterface(AttributeAccessorBase attribute)
		{
		}
	}

	/// <summary>
	/// Holds four fixed flags. The parameterless constructor gives the values for device types that
	/// DevicePropertiesLookup does not list: DMX encryption on, the other three off.
	/// </summary>
	internal sealed class DeviceProperties
	{
		private readonly bool _usesDmxEncryption;
		private readonly bool _isNewEncryption;
		private readonly bool _requiresSyncFrame;
		private readonly bool _supportsEpix;

		public DeviceProperties()
			: this(true, false, false, false)
		{
		}

		public DeviceProperties(bool usesDmxEncryption, bool isNewEncryption, bool requiresSyncFrame, bool supportsEpix)
		{
			_usesDmxEncryption = usesDmxEncryption;
			_isNewEncryption = isNewEncryption;
			_requiresSyncFrame = requiresSyncFrame;
			_supportsEpix = supportsEpix;
		}

		public bool UsesDmxEncryption
			=> _usesDmxEncryption;
		public bool IsNewEncryption
			=> _isNewEncryption;
		public bool RequiresSyncFrame
			=> _requiresSyncFrame;
		public bool SupportsEpix
			=> _supportsEpix;
	}

	internal static class DevicePropertiesLookup
	{
        /// <summary>
        /// Filled once in the static constructor and only read afterwards.
        /// </summary>
        private static readonly Dictionary<ISystemDeviceType, DeviceProperties> KnownProperties;
        
		static DevicePropertiesLookup()
		{
            KnownProperties = new Dictionary<ISystemDeviceType, DeviceProperties>();

			KnownProperties[LegacyENetControllerTypes.ButlerPro]     = new DeviceProperties(true, true, true, false);
			KnownProperties[LegacyENetControllerTypes.ButlerProepix] = new DeviceProperties(true, true, true, true);
		}

		/// <summary>
		/// Unlisted types get a new default instance on every call; each listed type always returns
		/// the same instance.
		/// </summary>
		internal static DeviceProperties GetProperties(ISystemDeviceType type)
		{
			DeviceProperties ret;
			if (!KnownProperties.TryGetValue(type, out ret))
				ret = new DeviceProperties();

			return ret;
		}
	}
}
