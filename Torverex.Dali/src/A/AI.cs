/*
 * Keeps the device list for one line engine, stored in tz. It adds, merges, finds and removes
 * devices by protocol type and short address, and raises device events through the engine.
 * Registration in S(QI) either merges a rescanned device into the entry already at its address or
 * adds it with its stored config. Every single-device removal path goes through S(int, bool),
 * which raises an offline event before it keeps or disposes the device. The ref-index S overload
 * picks the next device to service by running up to five rounds of falling priority, each starting
 * at the caller's index. Its last two rounds are throttled by nextQueryTime.
 */
using Torverex.Base.Utils;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using System;
using System.Collections.Generic;
using System.Linq;

namespace A
{
	internal sealed class AI : EW, IDisposable
	{
		#region Declarations

		public readonly MI tz;
		private bool disposed;
		/// <summary>
		/// Microsecond timestamp compared against HighResolutionCounter.Microseconds. Until it
		/// passes, the ref-index S skips its last two rounds. It is set 500 ms ahead whenever the
		/// final round finds nothing.
		/// </summary>
		private long nextQueryTime;

		/// <summary>
		/// Reomves offline devices quicker.
		/// </summary>
		private bool removeOfflineDevicesWithoutConfig;
		private readonly List<QI> deviceList;
		/// <summary>
		/// Keyed by the address's GetHashCode(). Entries are added only by S(DaliProtocolType,
		/// byte), with an empty Guid and 255 as the last constructor argument.
		/// </summary>
		private readonly Dictionary<int, DaliDeviceAddress> fastScanDevicesDictionary;
		// WARNING: Only for send response frames
		private DaliCommandFrame sendResponseFrame;
		private bool ignoreRandomizeDeviceCommand;

		#endregion

		#region Constructors and Destructor

		/// <summary>
		/// Several methods dereference tz without a null check (Configs, Devices, LineNo), so a
		/// null engine fails there even though event raising uses tz?.
		/// </summary>
		internal AI(MI engine)
		{
			tz = engine;
			RemoveOfflineDevicesWithoutConfig = false;
			deviceList = new List<QI>();
			fastScanDevicesDictionary = new Dictionary<int, DaliDeviceAddress>();
		}

		/// <summary>
		/// The disposed flag makes a second call a no-op. S() then disposes every device and raises
		/// one RelatedDevicesRemoved event per protocol type present.
		/// </summary>
		public void Dispose()
		{
			if (disposed)
			{
				return;
			}

			disposed = true;

			FastScanDevicesDictionary.Clear();
			S();
		}

		#endregion

		#region Public Properties

		public bool RemoveOfflineDevicesWithoutConfig
		{
			get { return removeOfflineDevicesWithoutConfig; }
			set { removeOfflineDevicesWithoutConfig = value; }
		}

		public List<QI> DeviceList
		{
			get { return deviceList; }
		}

		public Dictionary<int, DaliDeviceAddress> FastScanDevicesDictionary
		{
			get { return fastScanDevicesDictionary; }
		}

		#endregion

		#region Internal or Private Properties

		internal DaliCommandFrame SendResponseFrame
		{
			get { return sendResponseFrame; }
			set { sendResponseFrame = value; }
		}

		internal bool IgnoreRandomizeDeviceCommand
		{
			get { return ignoreRandomizeDeviceCommand; }
			set { ignoreRandomizeDeviceCommand = value; }
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// When an entry with the same hash code already exists, the call does nothing, so repeated
		/// calls for the same protocol type and address add only one entry.
		/// </summary>
		public void S(DaliProtocolType protocolType, byte shortAddress)
		{
			var address = new DaliDeviceAddress(Guid.Empty, protocolType, shortAddress, 255);
			if (!FastScanDevicesDictionary.ContainsKey(address.GetHashCode()))
			{
				FastScanDevicesDictionary.Add(address.GetHashCode(), address);
			}
		}

		/// <summary>
		/// Returns LI.K for a null device or a short address of 64 or more, LI.D when the device is
		/// merged into an existing entry, and LI.M when it is added. Simulator devices skip the
		/// range check and the config lookup, and are added with IsScanConfirmed false.
		/// </summary>
		public LI S(QI device)
		{
			if (device == null)
			{
				return LI.K;
			}

			if (device.IsSimulatorDevice)
			{
				DeviceList.Add(device);
				tz?.S(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Added, tz.Id, device.DeviceId, tz.LineNo, 
					device.ProtocolType, device.PropObjShortAddress.L, device.DeviceType, device.get_JY(), 0xFF));
				device.set_M(this);
				device.set_DY(this);
				device.IsScanConfirmed = false;
				return LI.M;
			}

			// Valid short addresses are 0 to 63; for example, 64 is rejected here before any
			// lookup.
			if (device.get_ShortAddress() >= 64)
			{
				return LI.K;
			}

			// The incoming device takes its DeviceId from the stored config, or Guid.Empty when
			// there is none. In the merge branch below, only the incoming device receives this id.
			var existing = adk(device.ProtocolType, device.get_ShortAddress());
			var config = tz.Configs.acc(device.ProtocolType, device.get_ShortAddress());
			if (config != null)
			{
				// Set the known guid
				device.DeviceId = config.DeviceId;
			}
			else
			{
				device.DeviceId = Guid.Empty;
			}

			// In the merge branch the existing object stays in the list and the incoming device is
			// never added. Only its random address, device type, state and flag are copied across.
			if (existing != null)
			{
				// We can only reach this state if the unique id is not set. Result of RandomAddress confirmation / Query Response frame Resent + Updated (Row: "Query RandomAddress").
				existing.PropObjRandomAddress.L = device.PropObjRandomAddress.L;
				if (device.PropObjRandomAddress.L != 0)
				{
					((LH)existing.PropObjRandomAddress).L = LH.QH.S;
				}

				existing.DeviceType = device.DeviceType;
				existing.IsScanConfirmed = true;

				// The type is compared after the copy above, so a DeviceTypeChanged event means
				// the scanned type differs from the stored config.
				if (config != null && config.DeviceType != existing.DeviceType)
				{
					tz?.S(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.DeviceTypeChanged, tz.Id, existing.DeviceId, tz.LineNo,
						existing.ProtocolType, existing.PropObjShortAddress.L, existing.DeviceType, existing.get_JY(), 0xFF));
				}

				// State and flag are copied only when either one differs. OnlineNotification is
				// raised only if the new state is nonzero, and it carries the incoming device's id
				// and address.
				if (existing.get_DY() != device.get_DY() || existing.get_JY() != device.get_JY())
				{
					existing.MY(device.get_DY());
					existing.NY(device.get_JY());

					// This is very important for the store job, later we receive a "state changed" event we have to decide if we should update the database
					// or not depending on this "last offline time" stored in the property values. To prevent the store job, setting the values MUST be done after
					// the events for offline state. This means changing the order of function calls should be done very carefully!
					if ((int)existing.get_DY() != 0)
					{
						tz?.S(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.OnlineNotification, tz.Id, device.DeviceId, tz.LineNo,
							device.ProtocolType, device.PropObjShortAddress.L, device.DeviceType, device.get_JY(), 0xFF));
					}
				}

				return LI.D;
			}

			// New-device path: nothing is registered at this protocol type and short address yet.
			if (device.PropObjRandomAddress.L != 0)
			{
				((LH)device.PropObjRandomAddress).L = LH.QH.S;
			}

			// The DeviceTypeChanged event is built from device.DeviceType before DY(config) runs,
			// so it reports the scanned type.
			config = tz.Configs.acc(device.ProtocolType, device.get_ShortAddress());
			if (config != null)
			{
				if (config.DeviceType != device.DeviceType)
				{
					tz?.S(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.DeviceTypeChanged, tz.Id, device.DeviceId, tz.LineNo,
						device.ProtocolType, device.PropObjShortAddress.L, device.DeviceType, device.get_JY(), 0xFF));
				}

				device.DY(config);
			}

			// Added is raised before OnlineNotification. The back-references and IsScanConfirmed
			// are set only after both events.
			DeviceList.Add(device);
			tz?.S(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Added, tz.Id, device.DeviceId, tz.LineNo,
				device.ProtocolType, device.PropObjShortAddress.L, device.DeviceType, device.get_JY(), 0xFF));

			if ((int)device.get_DY() != 0)
			{
				tz?.S(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.OnlineNotification, tz.Id, device.DeviceId, tz.LineNo,
					device.ProtocolType, device.PropObjShortAddress.L, device.DeviceType, device.get_JY(), 0xFF));
			}

			device.set_M(this);
			device.set_DY(this);
			device.IsScanConfirmed = true;

			return LI.M;
		}

		/// <summary>
		/// Matches by reference and stops at the first hit, because S(int, bool) may shrink the
		/// list.
		/// </summary>
		public void S(QI device, bool keepDevice)
		{
			for (var index = 0; index < DeviceList.Count; index++)
			{
				if (index < DeviceList.Count)
				{
					if (DeviceList[index] == device)
					{
						S(index, keepDevice);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Walks backward so that a removal at index does not shift entries not yet visited. Only
		/// D1Ext and D2 devices are affected; DaliStandard devices stay.
		/// </summary>
		public void S(bool keepDevice)
		{
			for (var index = DeviceList.Count - 1; index >= 0; index--)
			{
				var device = DeviceList[index];
				if (device != null)
				{
					if (device.ProtocolType == DaliProtocolType.D1Ext || device.ProtocolType == DaliProtocolType.D2)
					{
						S(index, keepDevice);
					}
				}
			}
		}

		/// <summary>
		/// Unlike S(int, bool), no per-device Offline or Removed events are raised. The events use
		/// Guid.Empty and address 255, and the list is cleared only after every device has been
		/// disposed.
		/// </summary>
		public void S()
		{
			var protocolTypes = new HashSet<DaliProtocolType>();
			for (var index = 0; index < DeviceList.Count; index++)
			{
				if (index < DeviceList.Count)
				{
					var device = DeviceList[index];
					if (device != null)
					{
						if (!protocolTypes.Contains(device.ProtocolType))
						{
							protocolTypes.Add(device.ProtocolType);
						}

						device.set_M(null);
						device.set_DY((AI)null);
						device.Dispose();
					}
				}
			}

			foreach (var protocolType in protocolTypes)
			{
				tz?.S(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.RelatedDevicesRemoved,
					tz.Id, Guid.Empty, tz.LineNo, protocolType, 255, 0, false, 0xFF));
			}

			DeviceList.Clear();
		}

		/// <summary>
		/// Walks backward and removes every match, so duplicate entries at one address are all
		/// handled in one call.
		/// </summary>
		public void S(DaliProtocolType protocolType, byte shortAddress, bool keepDevice)
		{
			for (var index = DeviceList.Count - 1; index >= 0; index--)
			{
				if (index < DeviceList.Count)
				{
					var device = DeviceList[index];
					if (device != null)
					{
						if (device.ProtocolType == protocolType && device.PropObjShortAddress.L == shortAddress)
						{
							S(index, keepDevice);
						}
					}
				}
			}
		}

		/// <summary>
		/// An out-of-range index does nothing. A nonzero state is forced to Offline, and
		/// OfflineNotification is raised in every case that reaches the device.
		/// </summary>
		public void S(int index, bool keepDevice)
		{
			// Bound check!
			if (index < 0 || index >= DeviceList.Count)
			{
				return;
			}

			var device = DeviceList[index];
			if (device != null)
			{
				if ((int)device.get_DY() != 0)
				{
					device.set_DY(DaliDeviceState.Offline);
				}

				tz?.S(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.OfflineNotification, tz.Id, device.DeviceId, tz.LineNo,
					device.ProtocolType, device.PropObjShortAddress.L, device.DeviceType, device.get_JY(), 0xFF));

				// Non-short-circuit &: the device stays in the list only when both get_DY() and
				// keepDevice are true. For EI devices, PropObjValuesInitialized is reset through
				// L(1, LH.QH.S) before returning.
				if (device.get_DY() & keepDevice)
				{
					if (device is EI)
					{
						device.PropObjValuesInitialized.L(1, LH.QH.S);
					}

					return;
				}

				// Removed is raised after RemoveAt. The back-references are cleared before
				// Dispose, and tz?.nd.P() runs last.
				if (index < DeviceList.Count)
				{
					DeviceList.RemoveAt(index);
				}

				tz?.S(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Removed, tz.Id, device.DeviceId, tz.LineNo,
					device.ProtocolType, device.PropObjShortAddress.L, device.DeviceType, device.get_JY(), 0xFF));
				device.set_M(null);
				device.set_DY((AI)null);
				device.Dispose();

				tz?.nd.P();
			}
		}

		/// <summary>
		/// Searches from the end, so with duplicate entries the most recently added match is
		/// returned. Returns null when nothing matches.
		/// </summary>
		public QI adk(DaliProtocolType protocolType, byte shortAddress)
		{
			for (var index = DeviceList.Count - 1; index >= 0; index--)
			{
				if (index < DeviceList.Count)
				{
					var device = DeviceList[index];
					if (device != null)
					{
						if (device.ProtocolType == protocolType && device.PropObjShortAddress.L == shortAddress)
						{
							return device;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Searches from the end. Passing Guid.Empty returns the last-added device whose id was
		/// left empty because no config existed.
		/// </summary>
		public QI S(Guid deviceId)
		{
			for (var index = DeviceList.Count - 1; index >= 0; index--)
			{
				if (index < DeviceList.Count)
				{
					var device = DeviceList[index];
					if (device != null)
					{
						if (device.DeviceId == deviceId)
						{
							return device;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Only DaliAddressType.Single can return true. Every other address type falls through to
		/// false.
		/// </summary>
		public bool S(DaliProtocolType protocolType, DaliAddressType addressType, byte address)
		{
			for (var index = DeviceList.Count - 1; index >= 0; index--)
			{
				if (index < DeviceList.Count)
				{
					var device = DeviceList[index];
					if (device != null ? device.ProtocolType == protocolType : false)
					{
						if (addressType == DaliAddressType.Single && device.DY(address))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Applies the property through DY(property) to every device that IsAddressed selects; a
		/// null property throws before any device is touched.
		/// </summary>
		public void S(DaliProtocolType protocolType, DaliAddressType addressType, byte address, LH property)
		{
			if (property == null)
			{
				throw new ArgumentNullException("Parameter value is null! Parameter name: value");
			}

			foreach (var device in DeviceList)
			{
				if (IsAddressed(device, protocolType, addressType, address))
				{
					device.DY(property);
				}
			}
		}

		/// <summary>
		/// Returns the first short address from startAddress up to 63 with no device of that
		/// protocol, or 0xFF if none is free. Example: devices at 0, 1 and 3 with startAddress 0
		/// give 2; startAddress 64 gives 0xFF at once.
		/// </summary>
		public byte adl(DaliProtocolType protocolType, byte startAddress)
		{
			for (var address = startAddress; address < 64; address++)
			{
				var device = adk(protocolType, address);
				if (device == null)
				{
					return address;
				}
			}

			return 0xFF;
		}

		/// <summary>
		/// Same search as adl, but it also stops at an occupied address whose device reports
		/// get_DY() equal to QI.HI.D.
		/// </summary>
		public byte O(DaliProtocolType protocolType, byte startAddress)
		{
			// GetSBWDevice will return after the first Query frame if this state would not be checked.
			for (var address = startAddress; address < 64; address++)
			{
				var device = adk(protocolType, address);
				if (device == null)
				{
					return address;
				}

				if (device.get_DY() == QI.HI.D)
				{
					return address;
				}
			}

			return 0xFF;
		}

		/// <summary>
		/// Returns the first match in list order, not the lowest address. The short address must
		/// lie between startAddress and 63, and get_ZY() must equal state.
		/// </summary>
		public QI adp(DaliProtocolType protocolType, byte startAddress, bool state)
		{
			for (var index = 0; index < DeviceList.Count; index++)
			{
				if (index < DeviceList.Count)
				{
					var device = DeviceList[index];
					if (device != null ? device.ProtocolType == protocolType : false)
					{
						if (device.PropObjShortAddress.L >= startAddress && device.PropObjShortAddress.L < 64 && device.get_ZY() == state)
						{
							return device;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Each round visits every entry once, starting at WrapIndex(index) and wrapping to 0. For
		/// example, with 5 devices and index 3 the order is 3, 4, 0, 1, 2. On success, index is set
		/// to the found position. The result is PI.K for rounds one and two, PI.M for round three,
		/// PI.D for round five, and stays PI.S for round four.
		/// </summary>
		public QI S(ref int index, DaliProtocolType protocolType, LH.XH queryType, out PI result)
		{
			result = PI.S;
			if (DeviceList.Count == 0)
			{
				return null;
			}
			
			QI found = null;
			var current = WrapIndex(index);
			var count = 0;
			// Like the later passes, this first pass starts at index and makes a full round.
			for (; count < DeviceList.Count; count++)
			{
				if (current >= DeviceList.Count)
				{
					current = 0;
				}

				if (current >= DeviceList.Count)
				{
					break;
				}

				var candidate = DeviceList[current];
				// Round one picks a device where both get_MY() and get_RY() hold.
				if (candidate != null && candidate.get_MY() && candidate.get_RY())
				{
					found = candidate;
					index = current;
					result = PI.K;
					break;
				}

				current++;
			}

			// Return if a fast device was found.
			if (found != null)
			{
				return found;
			}

			current = WrapIndex(index);
			count = 0;
			for (; count < DeviceList.Count; count++)
			{
				if (current >= DeviceList.Count)
				{
					current = 0;
				}

				if (current >= DeviceList.Count)
				{
					break;
				}

				// Try to find AG-UEA devices and devices with jobs first, otherwise we would create a unneccessary big delay here.
				var jobDevice = DeviceList[current];
				// Round two picks a device with get_MY() and a non-empty UpdateJobQueue.
				if (jobDevice != null && jobDevice.get_MY() && jobDevice.UpdateJobQueue.Count > 0)
				{
					found = jobDevice;
					index = current;
					result = PI.K;
					break;
				}

				current++;
			}

			// Return if a fast device was found.
			if (found != null)
			{
				return found;
			}

			current = WrapIndex(index);
			count = 0;
			for (; count < DeviceList.Count; count++)
			{
				if (current >= DeviceList.Count)
				{
					current = 0;
				}

				if (current >= DeviceList.Count)
				{
					break;
				}

				// Return devices like VG-DALI, and DC-controller devices first, i.E. all devices with static property jobs and queries.
				if (HasStaticPropertyJob(DeviceList[current], protocolType))
				{
					found = DeviceList[current];
					index = current;
					result = PI.M;
					break;
				}

				current++;
			}

			if (found != null)
			{
				return found;
			}

			// Check if we are already penetrating the line. This function should NEVER eat worktime.
			if (nextQueryTime > HighResolutionCounter.Microseconds)
			{
				return null;
			}

			current = WrapIndex(index);
			count = 0;
			for (; count < DeviceList.Count; count++)
			{
				if (current >= DeviceList.Count)
				{
					current = 0;
				}

				if (current >= DeviceList.Count)
				{
					break;
				}

				// Round four passes checkAll as true; a hit here returns the device with result
				// still PI.S.
				if (HasPropertyQuery(DeviceList[current], protocolType, queryType, true))
				{
					found = DeviceList[current];
					index = current;
					break;
				}

				current++;
			}

			if (found != null)
			{
				return found;
			}

			current = WrapIndex(index);
			count = 0;
			for (; count < DeviceList.Count; count++)
			{
				if (current >= DeviceList.Count)
				{
					current = 0;
				}

				if (current >= DeviceList.Count)
				{
					break;
				}

				// Round five takes the first device whose sn has passed and calls
				// Q(EstimateReinterrogationTime(), false) on it. Devices after the found one in
				// this round are not visited.
				if (IsQueryDue(DeviceList[current]))
				{
					found = DeviceList[current];
					found.Q(EstimateReinterrogationTime(), false);
					index = current;
					result = PI.D;
					break;
				}

				// Release the IsScanConfirmed flag, so that the device is not sent to MarkedForDeletion list during one scan.
				var other = DeviceList[current];
				if (other != null)
				{
					if (other.get_MY())
					{
						other.set_SY(false);
					}
				}

				current++;
			}

			if (found == null)
			{
				// Example: if nothing is due at time T, rounds four and five are skipped until T
				// plus 500 ms.
				nextQueryTime = TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, 500);
			}

			return found;
		}

		/// <summary>
		/// A result above 1 means several entries share one protocol type and short address.
		/// </summary>
		public int adm(DaliProtocolType protocolType, byte shortAddress)
		{
			var count = 0;
			foreach (var device in DeviceList)
			{
				if (device.ProtocolType == protocolType && device.PropObjShortAddress.L == shortAddress)
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Same protocol type, but different address.
		/// </summary>
		public int S(DaliProtocolType protocolType)
		{
			var count = 0;
			foreach (var device in DeviceList)
			{
				if (device.ProtocolType == protocolType)
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Counts devices for which NY() is false. IsAddressed uses the same NY() test to decide
		/// Broadcast.
		/// </summary>
		public int O(DaliProtocolType protocolType)
		{
			// There shouldn't be no more than one instance per address type online!
			var count = 0;
			foreach (var device in DeviceList)
			{
				if (device.ProtocolType == protocolType)
				{
					if (!device.NY())
					{
						count++;
					}
				}
			}

			return count;
		}

		/// <summary>
		/// LineNo and LineEngineId are stamped from the engine before the arguments go to tz.O; a
		/// null argument is ignored.
		/// </summary>
		public void K(DaliDevicePropertyEventArgs args)
		{
			if (object.ReferenceEquals(args, null))
			{
				return;
			}

			args.LineNo = tz.LineNo;
			args.LineEngineId = tz.Id;

			tz.O(args);
		}

		/// <summary>
		/// Any state other than Online is reported as OfflineNotification.
		/// </summary>
		public void D(DaliProtocolType protocolType, byte shortAddress, DaliDeviceState state, bool deviceFlag, bool hasConfig, Guid deviceId, DaliDeviceType deviceType)
		{
			// Remove device if it doesnt have any config until it replies again.
			if (RemoveOfflineDevicesWithoutConfig && state == DaliDeviceState.Offline && !hasConfig)
			{
				// Goes through S(int, bool) with keepDevice true. That call raises its own
				// OfflineNotification, so this method returns without raising another.
				S(protocolType, shortAddress, true);
				return;
			}

			tz.S(new DaliDevicesEventArgs(state == DaliDeviceState.Online ? DaliDevicesEventArgs.DevicesEventType.OnlineNotification : DaliDevicesEventArgs.DevicesEventType.OfflineNotification,
				tz.Id, deviceId, tz.LineNo, protocolType, shortAddress, deviceType, deviceFlag, 0xFF));
		}

		public void M(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType deviceType, bool configured)
		{
			// The configured value travels in the same argument slot that other events use for the
			// device flag.
			tz.S(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.ConfigurationStateChanged, tz.Id, deviceId, tz.LineNo, protocolType, 
				shortAddress, deviceType, configured, 0xFF));
		}

		/// <summary>
		/// Counts come from tz.Devices.O, not directly from this list. Free slots are 64 minus the
		/// count, floored at 0. Example: 10 D1 devices give 54; 70 give 0.
		/// </summary>
		public void S(out int freeD1, out int freeD1Ext, out int freeD2)
		{
			int countD1, countD1Ext, countD2;
			tz.Devices.O(out countD1, out countD1Ext, out countD2);

			freeD1 = (countD1 >= 64) ? 0 : (64 - countD1);
			freeD1Ext = (countD1Ext >= 64) ? 0 : (64 - countD1Ext);
			freeD2 = (countD2 >= 64) ? 0 : (64 - countD2);
		}

		/// <summary>
		/// Devices of any other protocol type are not counted.
		/// </summary>
		public void O(out int countD1, out int countD1Ext, out int countD2)
		{
			countD1 = 0;
			countD1Ext = 0;
			countD2 = 0;
			foreach (var device in DeviceList)
			{
				switch (device.ProtocolType)
				{
					case DaliProtocolType.DaliStandard:
						countD1++;
						break;

					case DaliProtocolType.D1Ext:
						countD1Ext++;
						break;

					case DaliProtocolType.D2:
						countD2++;
						break;
				}
			}
		}

		#endregion

		#region Internal or Private Methods

		/// <summary>
		/// Sets IsScanConfirmed on every device of the protocol type; adq later removes devices of
		/// that type still left unconfirmed.
		/// </summary>
		internal void S(DaliProtocolType protocolType, bool confirmed)
		{
			foreach (var device in DeviceList)
			{
				if (device.ProtocolType == protocolType)
				{
					device.IsScanConfirmed = confirmed;
				}	
			}
		}

		/// <summary>
		/// Walks backward. A device of the type that is unconfirmed and whose get_DY() is false
		/// goes to S(index, true), which may still keep it.
		/// </summary>
		internal void adq(DaliProtocolType protocolType)
		{
			for (var index = DeviceList.Count - 1; index >= 0; index--)
			{
				var device = tz.Devices.DeviceList[index];
				if (device != null ? device.ProtocolType == protocolType : false)
				{
					if (!device.IsScanConfirmed)
					{
						if (!device.get_DY())
						{
							S(index, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Calls N(this) on each device in list order.
		/// </summary>
		internal void O()
		{
			for (var index = 0; index < DeviceList.Count; index++)
			{
				DeviceList[index].N(this);
			}
		}

		/// <summary>
		/// A null frame throws. Each addressed device handles the frame through E; a false return
		/// stops delivery to the devices after it. If any call set changed, T() runs on every
		/// device, not only the addressed ones.
		/// </summary>
		internal void S(AH frame)
		{
			if (frame == null)
			{
				throw new ArgumentNullException("Parameter value is null! Parameter name: value");
			}

			var changed = false;
			foreach (var device in DeviceList)
			{
				if (device != null)
				{
					if (IsAddressed(device, frame.ProtocolType, frame.AddressType, frame.Address))
					{
						if (!device.E(frame, this, ref changed))
						{
							break;
						}		
					}
				}
			}

			if (changed)
			{
				foreach (var device in DeviceList)
				{
					if (device != null)
					{
						device.T();
					}
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// An index outside the list becomes 0. Example: with Count 4, an index of 7 or -1 yields
		/// 0.
		/// </summary>
		private int WrapIndex(int index)
		{
			if (index < 0 || index >= DeviceList.Count)
			{
				index = 0;
			}

			return index;
		}

		/// <summary>
		/// Returns 180 below 20 devices, 270 from 20 to 39, and 360 from 40 up. The value is passed
		/// to Q by the ref-index S.
		/// </summary>
		private long EstimateReinterrogationTime()
		{
			// We dont have any time estimator if the whole re-interrogation process would be finished.
			if (DeviceList.Count < 20)
			{
				return 180;
			}

			if (DeviceList.Count < 40)
			{
				return 270;
			}

			return 360;
		}

		/// <summary>
		/// A null device or a different protocol type is never addressed. Broadcast uses NY(),
		/// Single uses DY(address), Group uses J(address), All always matches, and any other type
		/// matches nothing.
		/// </summary>
		private static bool IsAddressed(QI device, DaliProtocolType protocolType, DaliAddressType addressType, byte address)
		{
			if (device != null ? device.ProtocolType != protocolType : true)
			{
				return false;
			}

			var addressed = false;
			switch (addressType)
			{
				case DaliAddressType.Broadcast:
					if (device.NY())
					{
						addressed = true;
					}
					break;

				case DaliAddressType.Single:
					if (device.DY(address))
					{
						addressed = true;
					}
					break;

				case DaliAddressType.Group:
					if (device.J(address))
					{
						addressed = true;
					}
					break;

				case DaliAddressType.All:
					addressed = true;
					break;
			}

			return addressed;
		}

		private static bool HasStaticPropertyJob(QI device, DaliProtocolType protocolType)
		{
			if (device == null)
			{
				return false;
			}

			if (!device.get_MY())
			{
				return false;
			}

			// We dont need to compare the base class if we are searching a derived class block (Dali1 and Dali1Ext here).
			// The order of the checks here is different, should be faster, because this function is excessively used here.
			if (protocolType != 0 && ((uint)(protocolType - 1) <= 2U) && device.ProtocolType != protocolType)
			{
				return false;
			}

			if (device.Properties.abf())
			{
				return true;
			}

			return false;
		}

		private static bool HasPropertyQuery(QI device, DaliProtocolType protocolType, LH.XH queryType, bool checkAll)
		{
			if (device == null)
			{
				return false;
			}

			if (!device.get_MY())
			{
				return false;
			}

			// We dont need to compare the base class if we are searching a derived class block (Dali1 and Dali1Ext here).
			// The order of the checks here is different, should be faster, because this function is excessively used here.
			if (protocolType != 0 && ((uint)(protocolType - 1) <= 2U) && device.ProtocolType != protocolType)
			{
				return false;
			}

			// get_FY() selects the device whatever the query type.
			if (device.get_FY())
			{
				return true;
			}

			if (device.Properties.D(queryType, checkAll))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Due only when sn is strictly earlier than the current HighResolutionCounter
		/// microseconds.
		/// </summary>
		private static bool IsQueryDue(QI device)
		{
			if (device == null)
			{
				return false;
			}

			if (device.sn >= HighResolutionCounter.Microseconds)
			{
				return false;
			}

			return true;
		}

		#endregion

		#region Internal Types
		/// <summary>
		/// Result of S(QI): K for a rejected device, D for a merge into an existing entry, M for an
		/// added device.
		/// </summary>
		public enum LI
		{
			K,
			D,
			M
		}

		/// <summary>
		/// Result of the ref-index S: S when nothing was found or round four matched, K for rounds
		/// one and two, M for round three, D for round five.
		/// </summary>
		public enum PI
		{
			K,
			D,
			M,
			S
		}
		#endregion
	}
}
