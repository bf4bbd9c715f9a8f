using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Base.Utils;

namespace A
{
	//---------------------------------------------------------------------------
	//																		 ECA
	//---------------------------------------------------------------------------
	///<summary>
	/// Contains the list of devices detected by the DALI Engine.
	/// It provides methods to add a new device to the list and to update the devices list.
	/// It sends public notifications when a device is added or updated.
	///</summary>
	internal sealed class ECA : ZCA, IDisposable
	{
		///<summary> Reference to the parent DALI Line Engine </summary>
		public readonly YBA m_Parent = null;
		private Boolean m_bDisposed = false;
		private long m_milStartTimeStamp = 0;

		#region property RemoveOfflineDevicesWithoutConfig
		private Boolean m_bRemoveOfflineDevicesWithoutConfig = false;
		///<summary>
		///TRUE if the engine must remove from the device list offline devices that has no device configuration, otherwise FALSE.
		///</summary>
		public Boolean RemoveOfflineDevicesWithoutConfig
		{
			get { return m_bRemoveOfflineDevicesWithoutConfig; }
			set { m_bRemoveOfflineDevicesWithoutConfig = value; }
		}
		#endregion

		#region constructor
		/// <summary> Initializes a new instance of the ECA class. </summary>
		/// <param name="parent"> Parent DALI Line Engine. </param>
		internal ECA(YBA parent)
		{
			m_Parent = parent;
			m_bRemoveOfflineDevicesWithoutConfig = false;
			m_oDeviceList = new List<NBA>();
			m_oFastScanDevicesDictionary = new Dictionary<int, DaliDeviceAddress>();
		}
		#endregion

		#region method Dispose

		///<summary>
		///Releases all resources used by the DaliDeviceListManager.
		///</summary>
		public void Dispose()
		{
			// Repeated calls do nothing after the first.
			if (m_bDisposed)
				return;

			m_bDisposed = true;
			FastScanDevicesDictionary.Clear();
			// Remove all devices from the list and call Dispose on all of them
			ClearAllDevices();
		}

		#endregion

		#region property DeviceList

		private List<NBA> m_oDeviceList;
		///<summary> List of the DALI devices connected to a Line Engine.</summary>
		public List<NBA> DeviceList
		{
			get { return m_oDeviceList; }
		}

		#endregion

		#region property FastScanDevicesDictionary

		private Dictionary<int, DaliDeviceAddress> m_oFastScanDevicesDictionary;
		/// <summary>
		/// Dictionary containing DALI Protocol type and Short Address of the devices that collided during scan.
		/// </summary>
		public Dictionary<int, DaliDeviceAddress> FastScanDevicesDictionary
		{
			get { return m_oFastScanDevicesDictionary; }
		}

		#endregion

		#region property SendResponseFrame

		private DaliCommandFrame m_SendResponseFrame = null;
		internal DaliCommandFrame SendResponseFrame
		{
			get { return m_SendResponseFrame; }
			set { m_SendResponseFrame = value; }
		}

		#endregion

		#region property IgnoreRandomiseDeviceCommand

		private bool m_IgnoreRandomiseDeviceCommand = false;
		internal bool IgnoreRandomiseDeviceCommand
		{
			get { return m_IgnoreRandomiseDeviceCommand; }
			set { m_IgnoreRandomiseDeviceCommand = value; }
		}

		#endregion

		#region method AddFastScanDevice

		/// <summary>
		/// Adds the specified Protocol Type and Short Address to the fast scan devices dictionary.
		/// </summary>
		/// <param name="dProtocolType">
		/// A DaliProtocolType enum that represents the DALI Protocol Type.
		/// </param>
		/// <param name="kShortAddress">
		/// A value of type Byte that represents the Short Address.
		/// </param>
		public void AddFastScanDevice(DaliProtocolType dProtocolType, byte kShortAddress)
		{
			DaliDeviceAddress kDeviceAddress = new DaliDeviceAddress(System.Guid.Empty, dProtocolType, kShortAddress);
			// Entries are keyed by the address hash code, so a second add with the same key is
			// ignored, not replaced.
			if (!(FastScanDevicesDictionary.ContainsKey(kDeviceAddress.GetHashCode())))
			{
				FastScanDevicesDictionary.Add(kDeviceAddress.GetHashCode(), kDeviceAddress);
			}
		}

		#endregion

		#region class AddDeviceResult

		/// <summary>
		/// Rejected is the default (zero) value, so an uninitialised result reads as a rejection.
		/// </summary>
		public enum AddDeviceResult
		{
			Rejected = 0,
			Updated = 1,
			Added = 2
		}

		#endregion

		#region method AddDevice

		/// <summary>
		/// Adds a new device in the list of the devices that are connected to this DALI Line Engine instance.
		/// Emits an event to notify gateway that new device has been detected.
		/// </summary>
		/// <param name="newDevice"> A NBA object that represents the device to add to the list. </param>
		/// <returns> The result of the add operation. </returns>
		public AddDeviceResult AddDevice(NBA newDevice)
		{
			if (newDevice == null)
				return AddDeviceResult.Rejected;

			if (newDevice.IsSimulatorDevice)
			{
				// 1. set parent properties
				newDevice.DaliNetworkEngine = this;
				newDevice.Parent = this;
				newDevice.IsScanConfirmed = false;

				// 2. add the new device in the device list"
				DeviceList.Add(newDevice);

				// 3. notify about adding a new device
				m_Parent?.EmitDevicesEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Add, m_Parent.Id, newDevice.DeviceId, m_Parent.LineNo, newDevice.ProtocolType, newDevice.PropObjShortAddress.Value, newDevice.DeviceType, newDevice.PropObjConnectionError.Value));

				return AddDeviceResult.Added;
			}

			// Do not add devices with short address > 63
			if (newDevice.ShortAddress >= 64)
			{
				return AddDeviceResult.Rejected;
			}

			// 1. get the existing device and the device configuration
			NBA oDevice = GetDeviceByShortAddress(newDevice.ProtocolType, newDevice.ShortAddress);
			// The DeviceId comes from the configuration when one exists. Otherwise it is reset to
			// Guid.Empty, so a stale id on the incoming object is never kept.
			LEA oDeviceConfig = m_Parent.Configs.GetDeviceConfig(newDevice.ProtocolType, newDevice.ShortAddress);
			if (oDeviceConfig != null)
				newDevice.DeviceId = oDeviceConfig.DeviceId;
			else
				newDevice.DeviceId = Guid.Empty;

			// 2. if oDevice already exists, update device properties
			if (oDevice != null)
			{

				// copy unavailable properties from newDevice to oDevice before update
				oDevice.PropObjRandomAddress.Value = newDevice.PropObjRandomAddress.Value;
				// A random address of zero leaves the existing condition unchanged.
				if(newDevice.PropObjRandomAddress.Value != 0x00)
					oDevice.PropObjRandomAddress.Condition = HZ.NW.K;

				oDevice.DeviceType = newDevice.DeviceType;
				oDevice.IsScanConfirmed = true;


				// Report device type mismatch with configuration
				if (oDeviceConfig != null && oDeviceConfig.DeviceType != oDevice.DeviceType)
				{
					m_Parent?.EmitDevicesEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.DeviceTypesDoesNotMatchWithConfig, m_Parent.Id, oDevice.DeviceId, m_Parent.LineNo, oDevice.ProtocolType, oDevice.PropObjShortAddress.Value, oDevice.DeviceType, oDevice.PropObjConnectionError.Value));
				}

				// Found is emitted only when the connection state or error actually changed and
				// the new state is not Offline. Repeated scans of an unchanged device stay silent.
				if (oDevice.ConnectionState != newDevice.ConnectionState || oDevice.PropObjConnectionError.Value != newDevice.PropObjConnectionError.Value)
				{
					oDevice.ConnectionState = newDevice.ConnectionState;
					oDevice.PropObjConnectionError.Value = newDevice.PropObjConnectionError.Value;

					if (oDevice.ConnectionState != DaliDeviceState.Offline)
					{
						// notify about adding a new device
						m_Parent?.EmitDevicesEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Found, m_Parent.Id, newDevice.DeviceId, m_Parent.LineNo, newDevice.ProtocolType, newDevice.PropObjShortAddress.Value, newDevice.DeviceType, newDevice.PropObjConnectionError.Value));
					}
				}

				return AddDeviceResult.Updated;
			}

			// 3. mark the random address as valid if it is set
			if (newDevice.PropObjRandomAddress.Value != 0x00)
				newDevice.PropObjRandomAddress.Condition = HZ.NW.K;

			// 6. if oDevice does not exist, load the device configuration
			{
				// Same lookup as above, done again before the configuration is applied to the new
				// device.
				oDeviceConfig = m_Parent.Configs.GetDeviceConfig(newDevice.ProtocolType, newDevice.ShortAddress);
				if (oDeviceConfig != null)
				{
					// 8. Report device type mismatch with configuration
					if (oDeviceConfig.DeviceType != newDevice.DeviceType)
					{
						m_Parent?.EmitDevicesEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.DeviceTypesDoesNotMatchWithConfig, m_Parent.Id, newDevice.DeviceId, m_Parent.LineNo, newDevice.ProtocolType, newDevice.PropObjShortAddress.Value, newDevice.DeviceType, newDevice.PropObjConnectionError.Value));
					}

					// 9. Update the device with the related device config
					newDevice.LoadConfig(oDeviceConfig);
				}

				// 10. set parent properties 
				newDevice.DaliNetworkEngine = this;
				newDevice.Parent = this;

				newDevice.IsScanConfirmed = true;
				// 11. Add the new device in the device list"
				DeviceList.Add(newDevice);

				// 12. notify about adding a new device
				m_Parent?.EmitDevicesEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Add, m_Parent.Id, newDevice.DeviceId, m_Parent.LineNo, newDevice.ProtocolType, newDevice.PropObjShortAddress.Value, newDevice.DeviceType, newDevice.PropObjConnectionError.Value));

				if (newDevice.ConnectionState != DaliDeviceState.Offline)
				{
					// notify about found device
					m_Parent?.EmitDevicesEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Found, m_Parent.Id, newDevice.DeviceId, m_Parent.LineNo, newDevice.ProtocolType, newDevice.PropObjShortAddress.Value, newDevice.DeviceType, newDevice.PropObjConnectionError.Value));
				}
				return AddDeviceResult.Added;
			}
		}

		#endregion

		public void RemoveDevice(NBA oDevice, bool bRemoveTags)
		{
			// Only the first occurrence of the reference is removed. The count check guards
			// against the list shrinking while the loop runs.
			for (int kDeviceIndex = 0; kDeviceIndex < this.DeviceList.Count; kDeviceIndex++)
			{
				if (kDeviceIndex < this.DeviceList.Count)
				{
					if (this.DeviceList[kDeviceIndex] == oDevice)
					{
						this.RemoveDevice(kDeviceIndex, bRemoveTags);
						return;
					}
				}
			}
		}
		#region method ClearAllDevices

		/// <summary>
		/// Clears all the devices from the list and release all resources.
		/// </summary>
		/// <remarks>
		/// WARNING: All previously public stored devices' references become invalid
		/// </remarks>
		public void ClearAllDevices()
		{
			// Collects each protocol type once, so clients get one Clear event per protocol rather
			// than one per device.
			var allProtocolTypes = new HashSet<DaliProtocolType>();
			for (int kDeviceIndex = 0; kDeviceIndex < DeviceList.Count; kDeviceIndex++)
			{
				if (kDeviceIndex < DeviceList.Count)
				{
					NBA dev = DeviceList[kDeviceIndex];

					if (dev != null)
					{
						if (!allProtocolTypes.Contains(dev.ProtocolType))
							allProtocolTypes.Add(dev.ProtocolType);

						// Links to this manager are cut before Dispose, so a disposed device
						// cannot reach back into the list.
						dev.DaliNetworkEngine = null;
						dev.Parent = null;
						dev.Dispose();
					}
				}
			}
			// Notify all clients 1 notification per removed devices' protocol type
			foreach (var protoType in allProtocolTypes)
			{
				// Clear events carry 0xFF as the short address and no device id, since they cover
				// every device of that protocol.
				m_Parent?.EmitDevicesEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Clear, m_Parent.Id, Guid.Empty, m_Parent.LineNo, protoType, 0xFF, DaliDeviceType.None, false));
			}
			// The list is emptied only after every device has been disposed and every event sent.
			DeviceList.Clear();
		}

		#endregion

		public void RemoveDeviceByShortAddress(DaliProtocolType eProtocolType, byte kShortAddress, bool bRemoveTags)
		{
			// Runs backwards so that RemoveAt does not shift entries that are still to be visited.
			// Every matching duplicate is removed.
			for (int kIndex = this.DeviceList.Count - 1; kIndex >= 0; kIndex--)
			{
				if (kIndex < this.DeviceList.Count)
				{
					NBA oDevice = this.DeviceList[kIndex];
					if (oDevice?.ProtocolType == eProtocolType && oDevice.PropObjShortAddress.Value == kShortAddress)
					{
						this.RemoveDevice(kIndex, bRemoveTags);
					}
				}
			}
		}

		#region method RemoveDevice

		/// <summary>
		/// Removes a device from the list of the devices that are connected to this DALI Line Engine instance.
		/// Emits an event to notify gateway that a device has been removed.
		/// </summary>
		/// <param name="kIndex">Device list index</param>
		/// <param name="bRemoveTags">Remove tags</param>
		public void RemoveDevice(int kIndex, bool bRemoveTags)
		{
			if (kIndex < 0 || kIndex >= this.DeviceList.Count)
				return;

			NBA oDevice = this.DeviceList[kIndex];
			if (oDevice != null)
			{
				// Unknown is left as it is. Any other state becomes Offline before Lost is
				// reported.
				if (oDevice.ConnectionState != DaliDeviceState.Unknown)
				{
					oDevice.ConnectionState = DaliDeviceState.Offline;
				}

				m_Parent?.EmitDevicesEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Lost, m_Parent.Id, oDevice.DeviceId, m_Parent.LineNo, oDevice.ProtocolType, oDevice.PropObjShortAddress.Value, oDevice.DeviceType, oDevice.PropObjConnectionError.Value));

				// Without tag removal the device stays in the list, marked offline, and only Lost
				// is sent. Remove is never emitted on this path.
				if (bRemoveTags == false)
				{
					if (oDevice is RBA)
						oDevice.PropObjValuesInitialized.Update((byte)1, HZ.NW.K, false);

					return;
				}

				// The count is checked again because handlers of the Lost event can change the
				// list.
				if (kIndex < this.DeviceList.Count)
					this.DeviceList.RemoveAt(kIndex);

				// Remove is sent before the device is disposed, so handlers can still read its
				// fields.
				m_Parent?.EmitDevicesEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Remove, m_Parent.Id, oDevice.DeviceId, m_Parent.LineNo, oDevice.ProtocolType, oDevice.PropObjShortAddress.Value, oDevice.DeviceType, oDevice.PropObjConnectionError.Value));
				oDevice.DaliNetworkEngine = null;
				oDevice.Parent = null;
				oDevice.Dispose();

                m_Parent?.PropNWPropsReadyToBeCorrupted.Clear();
			}
		}
		#endregion

		public NBA GetDeviceByShortAddress(DaliProtocolType eProtocolType, byte kShortAddress)
		{
			// When duplicates exist, the match with the highest index wins.
			for (int kDeviceIndex = this.DeviceList.Count - 1; kDeviceIndex >= 0; kDeviceIndex--)
			{
				if (kDeviceIndex < this.DeviceList.Count)
				{
					NBA oDevice = this.DeviceList[kDeviceIndex];
					if (oDevice?.ProtocolType == eProtocolType && oDevice.PropObjShortAddress.Value == kShortAddress)
					{
						return oDevice;
					}
				}
			}

			return null;
		}

		public NBA GetDaliDevice(Guid kDeviceId)
		{
			for (int kDeviceIndex = this.DeviceList.Count - 1; kDeviceIndex >= 0; kDeviceIndex--)
			{
				if (kDeviceIndex < this.DeviceList.Count)
				{
					NBA oDevice = this.DeviceList[kDeviceIndex];

					if (oDevice?.DeviceId == kDeviceId)
					{
						return oDevice;
					}
				}
			}

			return null;
		}

		public bool ContainsDevice(DaliProtocolType eProtocolType, DaliAddressType eAddressType, byte kAddress)
		{
			for (int kDeviceIndex = this.DeviceList.Count - 1; kDeviceIndex >= 0; kDeviceIndex--)
			{
				if (kDeviceIndex < this.DeviceList.Count)
				{
					NBA oDevice = this.DeviceList[kDeviceIndex];
					// Only Single addressing can match. Group, broadcast and unaddressed queries
					// always return false.
					if (oDevice?.ProtocolType == eProtocolType && eAddressType == DaliAddressType.Single && oDevice.IsShortAddressMatch(kAddress))
					{
						return true;
					}
				}
			}

			return false;
		}

		public void UpdateDevicesProperty(DaliProtocolType eProtocolType, DaliAddressType eAddressType, byte kAddress, HZ oProperty)
		{
			if (oProperty == null)
			{
				throw new ArgumentNullException(nameof(oProperty));
			}

			foreach (NBA dev in DeviceList)
			{
				if (CheckDeviceAndProtocolForChanges(dev, eProtocolType, eAddressType, kAddress))
				{
					dev.UpdateProperty(oProperty);
				}
			}
		}

		/// <summary>
		/// Returns 0xFF when no address from kStartAddress up to 63 is free, including when
		/// kStartAddress is already 64 or more. The byte counter stops at 64, so it never wraps.
		/// </summary>
		public byte GetFirstFreeShortAddress(DaliProtocolType eProtocolType, byte kStartAddress)
		{
			for (byte kAddress = kStartAddress; kAddress < 64; kAddress++)
			{
				if (GetDeviceByShortAddress(eProtocolType, kAddress) == null)
				{
					return kAddress;
				}
			}

			return 0xFF;
		}

		public byte GetFirstAvailableShortAddress(DaliProtocolType eProtocolType, byte kStartAddress)
		{
			for (byte kAddress = kStartAddress; kAddress < 64; kAddress++)
			{
				NBA oDevice = GetDeviceByShortAddress(eProtocolType, kAddress);
				if (oDevice == null)
				{
					return kAddress;
				}
				// Unlike GetFirstFreeShortAddress, an address held by a device in address state E
				// also counts as available.
				if (oDevice.AddressState == NBA.VBA.E)
				{
					return kAddress;
				}
			}

			return 0xFF;
		}

		public NBA FindDeviceFromShortAddress(DaliProtocolType eProtocolType, byte kStartAddress, bool bIsAddressAssigned)
		{
			for (int kDeviceIndex = 0; kDeviceIndex < this.DeviceList.Count; kDeviceIndex++)
			{
				if (kDeviceIndex < this.DeviceList.Count)
				{
					NBA oDevice = this.DeviceList[kDeviceIndex];
					// Only devices with a short address in the range 0 to 63 are considered.
					if (oDevice?.ProtocolType == eProtocolType && oDevice.PropObjShortAddress.Value >= kStartAddress && oDevice.PropObjShortAddress.Value < 64 && oDevice.IsAddressAssigned == bIsAddressAssigned)
					{
						return oDevice;
					}
				}
			}

			return null;
		}

		#region class FindResult

		public enum FindResult
		{
			PendingJobs = 0,
			SpareScan = 1,
			MandatoryJobs = 2,
			Default = 3
		}

		#endregion

		#region method FindDevice

		/// <summary>
		/// Gets the first device that matches the specified parameters.
		/// </summary>
		/// <param name="currentIndex"> 
		/// Index on which the search is started. The method returns the index to pass to next call to get next device. 
		/// </param>
		/// <param name="eProtocolType"> 
		/// DALI bus type. It indicates to look into devices connected to DALI or DALI2. 
		/// If eProtocolType is <b>DaliProtocolType.None</b>, the method looks for devices of any protocol type. 
		/// </param>
		/// <param name="kDayLightState"> 
		/// <b>TRUE</b> if the day light condition must be satisfied by answering device, otherwise <b>FALSE</b>.
		/// </param>
		/// <param name="eFindResult"> Result of the search. </param>
		/// <returns> 
		/// The first device that matches the specified parameters. If no device 
		/// is found, the method returns null value.
		/// </returns>
		public NBA FindDevice(ref int currentIndex, DaliProtocolType eProtocolType, HZ.SW kDayLightState, out FindResult eFindResult)
		{
			eFindResult = FindResult.Default;
			// With an empty list the result stays Default and currentIndex is left untouched.
			if (DeviceList.Count == 0)
				return null;

			NBA oDevice = null;

			// first search for online devices with a detected primary/secondary device
			int kFirstLoopIndex = NormalizeDeviceListIndex(currentIndex);
			for (int kLoopIndex = 0; kLoopIndex < DeviceList.Count; kLoopIndex++)
			{
				// Wraps the cursor back to the start. The second check stops the pass if the list
				// shrank to zero while the loop was running.
				if (kFirstLoopIndex >= DeviceList.Count)
					kFirstLoopIndex = 0;
				// The list can shrink between iterations, so the index is tested again before it
				// is used.
				if (kFirstLoopIndex >= DeviceList.Count)
					break;
				NBA dev = DeviceList[kFirstLoopIndex];
				if (dev != null && dev.IsOnline && dev.IsPrimarySecondaryDeviceDetected)
				{
					oDevice = dev;
					// currentIndex is set to the matching device itself, not to the one after it.
					// The caller must advance it to move on.
					currentIndex = kFirstLoopIndex;
					eFindResult = FindResult.PendingJobs;
					break;
				}
				kFirstLoopIndex++;
			}
			if (oDevice != null)
				return oDevice;

			// second search for online devices with pending update jobs
			kFirstLoopIndex = NormalizeDeviceListIndex(currentIndex);
			for (int kLoopIndex = 0; kLoopIndex < DeviceList.Count; kLoopIndex++)
			{
				if (kFirstLoopIndex >= DeviceList.Count)
					kFirstLoopIndex = 0;
				if (kFirstLoopIndex >= DeviceList.Count)
					break;
				NBA oDev = DeviceList[kFirstLoopIndex];
				if (oDev != null && oDev.IsOnline && oDev.UpdateJobQueue.Count > 0)
				{
					oDevice = oDev;
					currentIndex = kFirstLoopIndex;
					eFindResult = FindResult.PendingJobs;
					break;
				}
				kFirstLoopIndex++;
			}
			if (oDevice != null)
				return oDevice;

			// third search for tags that must be acquired
			kFirstLoopIndex = NormalizeDeviceListIndex(currentIndex);
			for (int i1Index = 0; i1Index < DeviceList.Count; i1Index++)
			{
				if (kFirstLoopIndex >= DeviceList.Count)
					kFirstLoopIndex = 0;
				if (kFirstLoopIndex >= DeviceList.Count)
					break;

				if (CheckDeviceAndProtocolForScan(DeviceList[kFirstLoopIndex], eProtocolType))
				{
					oDevice = DeviceList[kFirstLoopIndex];
					currentIndex = kFirstLoopIndex;
					eFindResult = FindResult.MandatoryJobs;
					break;
				}
				kFirstLoopIndex++;
			}
			if (oDevice != null)
				return oDevice;

			// After a full search that found nothing, passes four and five are held off until the
			// 500 ms back-off set at the end has passed. Passes one to three still run on every
			// call.
			if (m_milStartTimeStamp > HighResolutionCounter.MicrosValue)
				return null;

			// fourth search for devices with values to update
			kFirstLoopIndex = NormalizeDeviceListIndex(currentIndex);
			for (int kLoopIndex = 0; kLoopIndex < DeviceList.Count; kLoopIndex++)
			{
				if (kFirstLoopIndex >= DeviceList.Count)
					kFirstLoopIndex = 0;
				if (kFirstLoopIndex >= DeviceList.Count)
					break;
				// This pass leaves eFindResult at Default. The caller tells a value-update hit
				// from the other results by that value.
				if (CheckDeviceAndProtocolForChanges(DeviceList[kFirstLoopIndex], eProtocolType, kDayLightState, true))
				{
					oDevice = DeviceList[kFirstLoopIndex];
					currentIndex = kFirstLoopIndex;
					break;
				}

				kFirstLoopIndex++;
			}
			if (oDevice != null)
				return oDevice;

			// fifth search for devices whose spare scan watchdog has expired
			kFirstLoopIndex = NormalizeDeviceListIndex(currentIndex);
			for (int kLoopIndex = 0; kLoopIndex < DeviceList.Count; kLoopIndex++)
			{
				if (kFirstLoopIndex >= DeviceList.Count)
					kFirstLoopIndex = 0;
				if (kFirstLoopIndex >= DeviceList.Count)
					break;
				if (IsOnlineDeviceWithSpareScan(DeviceList[kFirstLoopIndex]))
				{
					oDevice = DeviceList[kFirstLoopIndex];
					// Re-arms this device's watchdog before it is returned, so the same device is
					// not picked again by pass five on the next call.
					oDevice.UpdateWatchdogTimestamp(GetSpareScanWatchdogTimeout(), false);
					currentIndex = kFirstLoopIndex;
					eFindResult = FindResult.SpareScan;
					break;
				}
				kFirstLoopIndex++;
			}

			// Only a completely fruitless search sets the back-off. For example, a miss at time T
			// skips passes four and five until T + 500 ms.
			if (oDevice == null)
				m_milStartTimeStamp = HighResolutionCounter.AddMilliSecondsToMicros(HighResolutionCounter.MicrosValue, 500);

			return oDevice;
		}

		#endregion

		public int GetDeviceCountByShortAddress(DaliProtocolType eProtocolType, byte kShortAddress)
		{
			int kCount = 0;
			foreach (NBA dev in this.DeviceList)
			{
				if (dev.ProtocolType == eProtocolType && dev.PropObjShortAddress.Value == kShortAddress)
				{
					kCount++;
				}
			}

			return kCount;
		}

		public int GetDevicesCount(DaliProtocolType eProtocolType)
		{
			int kCount = 0;
			foreach (NBA dev in this.DeviceList)
			{
				if (dev.ProtocolType == eProtocolType)
				{
					kCount++;
				}
			}

			return kCount;
		}

		public int GetNotSleepingDevicesCount(DaliProtocolType eProtocolType)
		{
			int kCount = 0;
			foreach (NBA dev in this.DeviceList)
			{
				if (dev.ProtocolType == eProtocolType && dev.SleepMode != SMA.IInputPower)
				{
					kCount++;
				}
			}

			return kCount;
		}
		#region method OnDevicePropertyChanged

		/// <summary>
		/// Emits a <b>DevicePropertyChanged</b> event when a property changed.
		/// Includes the line number and the identifier of the <b>DaliLineEngine</b>.
		/// </summary>
		/// <param name="oEventArgs">
		/// A DaliDevicePropertyEventArgs object that contains the property changed event data. 
		/// </param>
		public void OnDevicePropertyChanged(DaliDevicePropertyEventArgs oEventArgs)
		{
			if (oEventArgs == null)
				return;

			oEventArgs.LineNo = m_Parent.LineNo;
			oEventArgs.LineEngineId = m_Parent.Id;

			m_Parent.EmitDevicePropertyChanged(oEventArgs);
		}

		#endregion

		#region method OnDeviceStateChanged

		/// <summary>
		/// Emits a <b>DevicesEvent</b> event when a device state changed.
		/// </summary>
		/// <param name="eProtocolType">
		/// DALI Protocol Type.
		/// </param>
		/// <param name="kShortAddress">
		/// The short address of the device.
		/// </param>
		/// <param name="eState">
		/// The new state of the device.
		/// </param>
		/// <param name="bIsLightSource">
		/// True if the device is a Light Source, otherwise False.
		/// </param>
		/// <param name="bIsConfigured">
		/// True if the device is configured, otherwise False.
		/// </param>
		/// <param name="kDeviceId">
		/// A Guid that contain the device identifier.
		/// </param>
		/// <param name="sType">
		/// A DaliDeviceType that contains
		/// the type of the device, that is a Daali 2 <b>Device Type</b>. 
		/// </param>
		public void OnDeviceStateChanged(DaliProtocolType eProtocolType, byte kShortAddress, DaliDeviceState eState, bool bIsLightSource, bool bIsConfigured, Guid kDeviceId, DaliDeviceType sType)
		{
			// Offline devices without configuration are dropped from the list, with their tags,
			// only when the option is enabled. Otherwise any state other than Online is reported
			// as Lost.
			if (m_bRemoveOfflineDevicesWithoutConfig && eState == DaliDeviceState.Offline && !bIsConfigured)
			{
				this.RemoveDeviceByShortAddress(eProtocolType, kShortAddress, true);
			}
			else
			{
				m_Parent.EmitDevicesEvent(new DaliDevicesEventArgs(eState == DaliDeviceState.Online ? DaliDevicesEventArgs.DevicesEventType.Found : DaliDevicesEventArgs.DevicesEventType.Lost, m_Parent.Id, kDeviceId, m_Parent.LineNo, eProtocolType, kShortAddress, sType, bIsLightSource));
			}
		}
		#endregion

		#region method OnCollisionDetectedChanged

		public void OnCollisionDetectedChanged(DaliProtocolType eProtocolType, byte kShortAddress, Guid kDeviceId, DaliDeviceType sType, bool bCollisionDetectedValue)
		{
			m_Parent.EmitDevicesEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.CollisionDetectedChanged, m_Parent.Id, kDeviceId, m_Parent.LineNo, eProtocolType, kShortAddress, sType, bCollisionDetectedValue));
		}

		#endregion

		#region method GetNumberOfRemainingAddresses

		public void GetNumberOfRemainingAddresses(out int kSystemRemainingAddressCount, out int kSyrovioRemainingAddressCount)
		{
			int iTotalDaliAssignedAddressesCount;
			int iTotalSyrovioInputAssignedAddressesCount;
			m_Parent.Devices.GetNumberOfDevices(out iTotalDaliAssignedAddressesCount, out iTotalSyrovioInputAssignedAddressesCount);

			// Clamped so the result is never negative. For example, 10 assigned gives 54
			// remaining, and 70 assigned gives 0.
			kSystemRemainingAddressCount = (iTotalDaliAssignedAddressesCount >= 64) ? 0 : 64 - iTotalDaliAssignedAddressesCount;
			kSyrovioRemainingAddressCount = (iTotalSyrovioInputAssignedAddressesCount >= 64) ? 0 : 64 - iTotalSyrovioInputAssignedAddressesCount;
		}

		#endregion

		#region method GetNumberOfDevices

		public void GetNumberOfDevices(out int iSysDevices, out int iSyrovioDevices)
		{
			iSysDevices = 0;
			iSyrovioDevices = 0;
			foreach(NBA device in DeviceList)
			{
				switch(device.ProtocolType)
				{
					// Devices of any other protocol type are not counted in either total.
					case DaliProtocolType.DaliStandard:			iSysDevices++; break;
					case DaliProtocolType.SyrovioInput:			iSyrovioDevices++; break;
				}
			}
		}

		#endregion


		#region method SetScanConfirmationOfProtocolDevices

		internal void SetScanConfirmationOfProtocolDevices(DaliProtocolType eProtocolType, bool bIsScanConfirmed)
		{
			foreach (NBA dev in DeviceList)
			{
				if (dev.ProtocolType == eProtocolType)
				{
					dev.IsScanConfirmed = bIsScanConfirmed;
				}
			}
		}
		#endregion

		#region method RemoveNotScannedDevices
		internal void RemoveNotScannedDevices(DaliProtocolType eProtocolType)
		{
			for (int kDeviceIndex = this.DeviceList.Count - 1; kDeviceIndex >= 0; kDeviceIndex--)
			{
				NBA oDevice = this.m_Parent.Devices.DeviceList[kDeviceIndex];
				if (oDevice?.ProtocolType == eProtocolType && !oDevice.IsScanConfirmed && oDevice.ConnectionState == DaliDeviceState.Unknown)
				{
					this.RemoveDevice(kDeviceIndex, true);
				}
			}
		}
		#endregion

		#region method ForceDevicesToReregisterThemselvesAsConsumersInSharedDictionary

		/// <summary>
		/// Forces all Devices to re-insert themselves as consumers into the shared collection of devices.
		/// </summary>

		internal void ForceDevicesToReregisterThemselvesAsConsumersInSharedDictionary()
		{
			for (int i = 0; i < DeviceList.Count; ++i)
			{
				DeviceList[i].DenitializeAndInitializeProperties(this);
			}
		}
		#endregion

		#region method OnRelayStateChanged
		internal void OnRelayStateChanged(EZ oCommand)
		{
			if (null == oCommand)
			{
				throw new ArgumentNullException($"Parameter {nameof(oCommand)} cannot be null when calling {nameof(OnRelayStateChanged)}.");
			}

			bool bDeviceDenitializedAndItméializedProperties = false;

			foreach (NBA device in DeviceList)
			{
				if (null != device && CheckDeviceAndProtocolForChanges(device, oCommand.ProtocolType, oCommand.AddressType, oCommand.Address))
				{
					// A false return stops the loop, so later matching devices are not reloaded.
					if (!device.ReloadRelaysConfiguration(oCommand, this, ref bDeviceDenitializedAndItméializedProperties))
					{
						break;
					}
				}
			}

			// If any device re-initialised its properties, tags are rebuilt on every device, not
			// just the matching ones.
			if (bDeviceDenitializedAndItméializedProperties)
			{
				foreach (NBA device in DeviceList)
				{
					device?.InitTags();
				}
			}
		}

		#endregion

		#region method NormalizeDeviceListIndex

		/// <summary>
		/// Returns a valid index greater or equal than 0 and less than count of the device list;
		/// If passed index parameter is invalid (<0 or >= Count) sets the <i>kNormalizedIndex</i> to 0.
		/// </summary>
		/// <returns>
		/// <i>kNormalizedIndex</i>.
		/// </returns>
		/// <param name="kIndex">
		/// Index of the item in the device list.
		/// </param>
		private int NormalizeDeviceListIndex(int kIndex)
		{
			int kNormalizedIndex = kIndex;
			// For example, with 5 devices an index of 5 or -1 becomes 0, while 3 stays 3.
			if (kIndex < 0 || kIndex >= this.DeviceList.Count)
				kNormalizedIndex = 0;
			
			return kNormalizedIndex;
		}

		#endregion


		#region method GetSpareScanWatchdogTimeout

		/// <summary>
		/// Returns the time the device list manager must wait to check if device has some value to update, 
		/// in the case no devices have pending jobs.
		/// </summary>
		/// <returns>
		/// The miliseconds of poll interval.
		/// </returns>
		private long GetSpareScanWatchdogTimeout()
		{
			// Larger lines get a longer spare-scan interval: 19 devices give 180, 20 to 39 give
			// 270, and 40 or more give 360.
			if (this.DeviceList.Count < 20)
			{
				return 180;
			}
			if (this.DeviceList.Count < 40)
			{
				return 270;
			}

			return 360;
		}

		#endregion

		#region method CheckDeviceAndProtocolForChanges

		/// <summary>
		/// Checks if the device address and the bus type match with the given ones.
		/// </summary>
		/// <param name="oDevice">
		/// A NBA object that represents the device to check.
		/// </param>
		/// <param name="eProtocolType">
		/// A DaliProtocolType enum that represents the DALI protocol type.
		/// </param>
		/// <param name="eAddressType">
		/// A DaliAddressType enum that represents the address type.
		/// </param>
		/// <param name="kShortAddress">
		/// A value of type byte that represents device short address.
		/// </param>
		private static bool CheckDeviceAndProtocolForChanges(NBA oDevice, DaliProtocolType eProtocolType, DaliAddressType eAddressType, byte kShortAddress)
		{
			// A null device yields a null protocol type, which never equals the requested value,
			// so nulls return false here.
			if (oDevice?.ProtocolType != eProtocolType)
			{
				return false;
			}

			bool bCheckResult = false;
			// Any address type not listed below leaves the result false.
			switch (eAddressType)
			{
				case DaliAddressType.Unaddressed:
					if (oDevice.IsBroadcastDeviceAddress())
					{
						bCheckResult = true;
					}
					break;
				case DaliAddressType.Single:
					if (oDevice.IsShortAddressMatch(kShortAddress))
					{
						bCheckResult = true;
					}
					break;
				case DaliAddressType.Group:
					if (oDevice.IsGroupMatch(kShortAddress))
					{
						bCheckResult = true;
					}
					break;
				case DaliAddressType.Broadcast:
					// broadcast command means that all devices must be interrogated, so checkResult is <b>true</b>
					bCheckResult = true;
					break;
			}

			return bCheckResult;
		}

		#endregion

		#region method CheckDeviceAndProtocolForScan

		/// <summary>
		/// Checks if the device has to initiate a device communication state Read job.
		/// </summary>
		/// <param name="oDevice">
		/// A NBA object that represents the device to check.
		/// </param>
		/// <param name="eProtocolType">
		/// A DaliProtocolType enum that represents the DALI bus type.
		/// </param>
		/// <returns>
		/// True if the device must be queried for state update, otherwise False.
		/// </returns>
		private static bool CheckDeviceAndProtocolForScan(NBA oDevice, DaliProtocolType eProtocolType)
		{
			if (oDevice == null)
				return false;

			// Only online devices.
			if (!oDevice.IsOnline)
				return false;

			// Check DALI protocol type.
			if (eProtocolType != DaliProtocolType.None && (eProtocolType == DaliProtocolType.DaliStandard || eProtocolType == DaliProtocolType.SyrovioInput) && oDevice.ProtocolType != eProtocolType)
				return false;

			return oDevice.Properties.IsDoJobsMandatory();
		}

		#endregion

		#region method CheckDeviceAndProtocolForChanges

		/// <summary>
		/// Checks if the device has to initiate a device property read job.
		/// </summary>
		/// <param name="oDevice">
		/// A NBA object that represents the device to check.
		/// </param>
		/// <param name="eProtocolType">
		/// A DaliProtocolType enum that represents the DALI bus type.
		/// </param>
		/// <param name="bDayLightState">
		/// True if the property is being polled because of a day light condition change .
		/// </param>
		/// <param name="bIgnoreHardwareState">
		/// True if the hardware state of the properties must be ignored, otherwise False.
		/// </param>
		/// <returns>
		/// True if the property must be queried, otherwise False.
		/// </returns>
		private static bool CheckDeviceAndProtocolForChanges(NBA oDevice, DaliProtocolType eProtocolType, HZ.SW bDayLightState, bool bIgnoreHardwareState)
		{
			if (oDevice == null)
				return false;

			// Only online devices.
			if (!oDevice.IsOnline)
				return false;

			// Check DALI protocol type.
			if (eProtocolType != DaliProtocolType.None && (eProtocolType == DaliProtocolType.DaliStandard || eProtocolType == DaliProtocolType.SyrovioInput) && oDevice.ProtocolType != eProtocolType)
				return false;

			// Check device and protocol for hardware property state changes.
			return oDevice.Properties.CheckForValueUpdate(bDayLightState, bIgnoreHardwareState);
		}

		#endregion

		#region method IsOnlineDeviceWithSpareScan

		/// <summary>
		/// Checks if the spare scan watchdog of the device has expired.
		/// </summary>
		/// <param name="oDevice">
		/// A NBA object that represents the device to check.
		/// </param>
		/// <returns>
		/// True if the spare scan watchdog of the device has expired, otherwise False.
		/// </returns>
		private static bool IsOnlineDeviceWithSpareScan(NBA oDevice)
		{
			if (oDevice == null)
				return false;

			// The watchdog is held in microseconds and counts as expired once it is earlier than
			// the current counter value.
			return oDevice.SpareScanWatchdog < HighResolutionCounter.MicrosValue;
		}
		#endregion
	}
}
