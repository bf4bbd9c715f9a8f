/*
 * Keeps the list of DALI devices on one line and reconciles scan results with that list and with
 * the stored device configs. Every add, update and removal is reported to the line engine as a
 * devices-changed event. Devices added here get this object as property observer and parent, so
 * their property, state and collision changes arrive through the observer methods and are
 * forwarded with the line number and engine id. GetNextMostImportantUpdateDevice picks devices to
 * update in round-robin order across several priority stages. ExecuteCommandInterpretation passes
 * decoded bus commands to every device the command's address reaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using log4net;

namespace Torverex.Dali.Engine
{
  internal class DaliRealDevices : IDaliPropertyObserver, IDisposable
  {
    /// <summary>
    /// Tells the caller which stage of GetNextMostImportantUpdateDevice chose the device.
    /// AllUpdateable is the default. It is also left unchanged when the priority-property stage
    /// chooses a device or when no device is found.
    /// </summary>
    public enum PreferredUpdateMode
    {
      OnlyJobQueue,
      OnlyOfflineProperties,
      JobQueueAndInstantUpdate,
      AllUpdateable,
    }

    /// <summary>
    /// Result of Add. InvalidDevice means a null device or a non-simulator short address of 64 or
    /// above, and in that case nothing is changed.
    /// </summary>
    public enum AddResult
    {
      InvalidDevice,
      UpdateExistingDevice,
      AddNewDevice,
    }

    public readonly DaliLineEngine LineEngine;

    private bool _isDisposed;
    /// <summary>
    /// A HighResolutionCounter time in microseconds. While it lies in the future, the
    /// priority-property stage and the state-check stage of GetNextMostImportantUpdateDevice are
    /// skipped. It is pushed 500 ms ahead whenever no stage finds a device.
    /// </summary>
    private long _nextPropertyCheckInMicros;

    #region Constructor

    internal DaliRealDevices(DaliLineEngine lineEngine)
    {
      LineEngine = lineEngine;

      RemoveOfflineDevicesWithoutConfig = false;

      DeviceList = new List<DaliRealDevice>();
      // Keyed by the hash code of the address rather than by the address itself, so
      // AddDeviceToFastScanDevices treats two addresses with the same hash code as one entry.
      FastScanDevicesDictionary = new Dictionary<int, DaliDeviceAddress>();
    }

    #endregion Constructor



    #region Destructor
    #region IDisposable

    public void Dispose()
    {
      // Guards against a second Dispose, which would otherwise dispose the already cleared devices
      // again and fire ClearDevice events again.
      if (_isDisposed) { return; }
      _isDisposed = true;

      FastScanDevicesDictionary.Clear();

      Clear();
    }

    #endregion IDisposable
    #endregion Destructor

    #region Property
    #region public

    /// <summary>
    /// Read by OnDeviceStateChanged. When true, a device that reports Offline and has no config is
    /// removed from the list instead of producing a login-failed event.
    /// </summary>
    public bool RemoveOfflineDevicesWithoutConfig { get; set; }

    public List<DaliRealDevice> DeviceList { get; }

    public Dictionary<int, DaliDeviceAddress> FastScanDevicesDictionary { get; }

    #endregion public

    #region internal

    internal DaliCommandFrame SendResponseFrame { get; set; }

    internal bool IgnoreRandomizeDeviceCommand { get; set; }

    #endregion internal

    #endregion Property

    #region Methods
    #region public

    /// <summary>
    /// This method adds the device to a fast-scan device dictionary. This is used for devices, for which a device
    /// configuration doesn't exist. Otherwise the line engine would do a complete device scan that takes a long time.
    /// Unknown devices that are added to this dictionary will be discovered when the line engine does a fast scan.
    /// The fast scan retrieves the real address of the device without any lookup tables and programs the device with a
    /// p-Set command to a temporarily device item object, which lives only until the fast scan thread removes it after
    /// some timeout. In this way it is possible to verify or read a device configuration that exist.
    /// </summary>
    /// <param name="protocolType">The DALI protocol type (DT)</param>
    /// <param name="shortAddress">The DALI short address (AA)</param>
    public void AddDeviceToFastScanDevices(DaliProtocolType protocolType, byte shortAddress)
    {
      var deviceAddress = new DaliDeviceAddress(Guid.Empty, protocolType, shortAddress, 255);
      // Dictionary.Add throws on a duplicate key, so this check makes repeated requests for the
      // same address harmless.
      if (!FastScanDevicesDictionary.ContainsKey(deviceAddress.GetHashCode()))
      {
        FastScanDevicesDictionary.Add(deviceAddress.GetHashCode(), deviceAddress);
      }
    }

    /// <summary>
    /// Merges one scanned or simulated device into the list. A simulator device skips the address
    /// check and the config lookup and is always appended, even if it is a duplicate, with
    /// IsScanConfirmed false. Any other device updates an existing entry with the same protocol
    /// type and short address if there is one; otherwise it is appended.
    /// </summary>
    public AddResult Add(DaliRealDevice realDevice)
    {
      if (realDevice == null) { return AddResult.InvalidDevice; }

      if (realDevice.IsSimulatorDevice)
      {
        DeviceList.Add(realDevice);
        LineEngine?.FireDevicesChangedEvent(new DaliDevicesEventArgs(
          DaliDevicesEventArgs.DevicesEventType.AddDevice, LineEngine.Id, realDevice.DeviceId, LineEngine.LineNo, realDevice.ProtocolType,
          realDevice.PropObjShortAddress.Value, realDevice.DeviceType, realDevice.IsCollisionDetected, 255));
        realDevice.PropertyObserver = this;
        realDevice.Parent = this;
        realDevice.IsScanConfirmed = false;
        return AddResult.AddNewDevice;
      }

      // Valid short addresses are 0 to 63. For example, 64 or 255 returns InvalidDevice before the
      // list or the device is touched.
      if (realDevice.ShortAddress >= 64) { return AddResult.InvalidDevice; }

      var existingDevice = GetByShortAddress(realDevice.ProtocolType, realDevice.ShortAddress);
      var deviceConfig = LineEngine.Configs.GetByShortAddress(realDevice.ProtocolType, realDevice.ShortAddress);
      // The device id is set from the config before the existing-entry check. A device without a
      // config gets Guid.Empty, which GetByDeviceId can then match.
      if (deviceConfig != null) { realDevice.DeviceId = deviceConfig.DeviceId; } else { realDevice.DeviceId = Guid.Empty; }

      if (existingDevice != null)
      {
        // The existing object stays in the list and keeps its observer. Only the random address,
        // type, scan flag, state and collision flag are copied from the incoming object, which is
        // not stored. A random address of 0 is copied, but its state is not set to Confirmed.
        existingDevice.PropObjRandomAddress.Value = realDevice.PropObjRandomAddress.Value;
        if (realDevice.PropObjRandomAddress.Value != 0)
        {
          existingDevice.PropObjRandomAddress.State = DaliBaseProperty.ValueState.Confirmed;
        }

        existingDevice.DeviceType = realDevice.DeviceType;
        existingDevice.IsScanConfirmed = true;

        if (deviceConfig != null)
        {
          // A config whose device type differs from the scanned type produces a ModifyDevice
          // event. That event carries the existing entry's device id, which this method does not
          // change.
          if (deviceConfig.DeviceType != existingDevice.DeviceType)
          {
            LineEngine?.FireDevicesChangedEvent(new DaliDevicesEventArgs(
              DaliDevicesEventArgs.DevicesEventType.ModifyDevice, LineEngine.Id, existingDevice.DeviceId, LineEngine.LineNo, existingDevice.ProtocolType,
              existingDevice.PropObjShortAddress.Value, existingDevice.DeviceType, existingDevice.IsCollisionDetected, 255));
          }
        }

        // State and collision are written only when one of them differs. A login-success event
        // follows for any resulting state other than Offline. This method fires no event for a
        // change to Offline.
        if (existingDevice.State != realDevice.State || existingDevice.IsCollisionDetected != realDevice.IsCollisionDetected)
        {
          existingDevice.SetDeviceState(realDevice.State);
          existingDevice.SetIsCollisionDetected(realDevice.IsCollisionDetected);
          if (existingDevice.State != DaliDeviceState.Offline)
          {
            LineEngine?.FireDevicesChangedEvent(new DaliDevicesEventArgs(
              DaliDevicesEventArgs.DevicesEventType.CommunicationLoginSuccess, LineEngine.Id, realDevice.DeviceId, LineEngine.LineNo, realDevice.ProtocolType,
              realDevice.PropObjShortAddress.Value, realDevice.DeviceType, realDevice.IsCollisionDetected, 255));
          }
        }

        return AddResult.UpdateExistingDevice;
      }

      if (realDevice.PropObjRandomAddress.Value != 0) { realDevice.PropObjRandomAddress.State = DaliBaseProperty.ValueState.Confirmed; }
      deviceConfig = LineEngine.Configs.GetByShortAddress(realDevice.ProtocolType, realDevice.ShortAddress);
      // For a new device with a config, the ModifyDevice check and the property initialisation
      // both happen before it is added. The AddDevice event then reports the values taken from the
      // config.
      if (deviceConfig != null)
      {
        if (deviceConfig.DeviceType != realDevice.DeviceType)
        {
          LineEngine?.FireDevicesChangedEvent(new DaliDevicesEventArgs(
            DaliDevicesEventArgs.DevicesEventType.ModifyDevice, LineEngine.Id, realDevice.DeviceId, LineEngine.LineNo, realDevice.ProtocolType,
            realDevice.PropObjShortAddress.Value, realDevice.DeviceType, realDevice.IsCollisionDetected, 255));
        }

        realDevice.InitializeDevicePropertiesFromDeviceConfig(deviceConfig);
      }
      DeviceList.Add(realDevice);
      LineEngine?.FireDevicesChangedEvent(new DaliDevicesEventArgs(
        DaliDevicesEventArgs.DevicesEventType.AddDevice, LineEngine.Id, realDevice.DeviceId, LineEngine.LineNo, realDevice.ProtocolType,
        realDevice.PropObjShortAddress.Value, realDevice.DeviceType, realDevice.IsCollisionDetected, 255));
      // This path uses the class's own wrapper, which forwards to the line engine just like the
      // direct calls above.
      if (realDevice.State != DaliDeviceState.Offline)
      {
        FireDevicesChangedEvent(new DaliDevicesEventArgs(
          DaliDevicesEventArgs.DevicesEventType.CommunicationLoginSuccess, LineEngine.Id, realDevice.DeviceId, LineEngine.LineNo, realDevice.ProtocolType,
          realDevice.PropObjShortAddress.Value, realDevice.DeviceType, realDevice.IsCollisionDetected, 255));
      }
      // Observer and parent are attached only after the add events are fired and the config
      // initialisation has run.
      realDevice.PropertyObserver = this;
      realDevice.Parent = this;
      realDevice.IsScanConfirmed = true;
      return AddResult.AddNewDevice;
    }

    public void FireDevicesChangedEvent(DaliDevicesEventArgs eventArgs)
    {
      LineEngine?.FireDevicesChangedEvent(eventArgs);
    }

    /// <summary>
    /// Matches by reference, not by address. Only the first matching entry is removed, and an
    /// unknown device is ignored.
    /// </summary>
    public void Remove(DaliRealDevice device, bool removeOnlyWithoutConfig)
    {
      for (int i = 0; i < DeviceList.Count; i++)
      {
        if (i < DeviceList.Count && ReferenceEquals(DeviceList[i], device))
        {
          RemoveAt(i, removeOnlyWithoutConfig);
          return;
        }
      }
    }

    /// <summary>
    /// Walks backwards so that RemoveAt shifts only entries that have already been visited. Only
    /// SyrovioInput and DaliInput devices are affected.
    /// </summary>
    public void RemoveAllInputs(bool removeOnlyWithoutConfig)
    {
      for (int i = DeviceList.Count - 1; i >= 0; i--)
      {
        var device = DeviceList[i];
        if (device == null) { continue; }
        if (device.ProtocolType != DaliProtocolType.SyrovioInput && device.ProtocolType != DaliProtocolType.DaliInput) { continue; }
        RemoveAt(i, removeOnlyWithoutConfig);
      }
    }

    /// <summary>
    /// Disposes every device with its observer and parent detached, but fires no per-device events.
    /// Instead it fires one ClearDevice event for each distinct protocol type, with Guid.Empty and
    /// short address 255, and then empties the list. For example, two DaliStandard devices and one
    /// DaliInput device produce two ClearDevice events.
    /// </summary>
    public void Clear()
    {
      var lastProtocolType = new HashSet<DaliProtocolType>();
      for (int i = 0; i < DeviceList.Count; i++)
      {
        if (i >= DeviceList.Count) { break; }
        var device = DeviceList[i];
        if (device == null) { continue; }
        if (!lastProtocolType.Contains(device.ProtocolType)) { lastProtocolType.Add(device.ProtocolType); }
        device.PropertyObserver = null;
        device.Parent = null;
        device.Dispose();
      }
      foreach (var protocolType in lastProtocolType)
      {
        LineEngine?.FireDevicesChangedEvent(new DaliDevicesEventArgs(
          DaliDevicesEventArgs.DevicesEventType.ClearDevice, LineEngine.Id, Guid.Empty, LineEngine.LineNo, protocolType,
          255, DaliDeviceType.NotDefined, false, 255));
      }
      DeviceList.Clear();
    }

    /// <summary>
    /// Removes every entry with this protocol type and short address, not only the first. Walking
    /// backwards keeps the remaining indices valid.
    /// </summary>
    public void RemoveByShortAddress(DaliProtocolType protocolType, byte shortAddress, bool removeOnlyWithoutConfig)
    {
      for (int i = DeviceList.Count - 1; i >= 0; i--)
      {
        if (i >= DeviceList.Count) { continue; }
        var device = DeviceList[i];
        if (device == null) { continue; }
        if (device.ProtocolType != protocolType) { continue; }
        if (device.PropObjShortAddress.Value != shortAddress) { continue; }
        RemoveAt(i, removeOnlyWithoutConfig);
      }
    }

    /// <summary>
    /// Always marks the device Offline and fires a login-failed event first. With
    /// removeOnlyWithoutConfig set, a device that has a config stays in the list, and a ballast
    /// additionally gets PropObjValuesInitialized confirmed as 1. Otherwise the entry is removed, a
    /// RemoveDevice event is fired, and the device is detached and disposed. Finally the update
    /// processor is asked to check for unaddressed devices.
    /// </summary>
    public void RemoveAt(int index, bool removeOnlyWithoutConfig)
    {
      if (index < 0 || index >= DeviceList.Count) { return; }
      var device = DeviceList[index];
      if (device != null)
      {
        if (device.State != DaliDeviceState.Offline)
        {
          device.State = DaliDeviceState.Offline;
        }
        LineEngine?.FireDevicesChangedEvent(new DaliDevicesEventArgs(
          DaliDevicesEventArgs.DevicesEventType.CommunicationLoginFailed, LineEngine.Id, device.DeviceId, LineEngine.LineNo, device.ProtocolType,
          device.PropObjShortAddress.Value, device.DeviceType, device.IsCollisionDetected, 255));

        if (device.HasConfig && removeOnlyWithoutConfig)
        {
          if (device is DaliRealBallast ballast)
          {
            ballast.PropObjValuesInitialized.SetValue(1, DaliBaseProperty.ValueState.Confirmed);
          }
          return;
        }
        if (index < DeviceList.Count) { DeviceList.RemoveAt(index); }
        LineEngine?.FireDevicesChangedEvent(new DaliDevicesEventArgs(
         DaliDevicesEventArgs.DevicesEventType.RemoveDevice, LineEngine.Id, device.DeviceId, LineEngine.LineNo, device.ProtocolType,
         device.PropObjShortAddress.Value, device.DeviceType, device.IsCollisionDetected, 255));
        device.PropertyObserver = null;
        device.Parent = null;
        device.Dispose();
        LineEngine?.DeviceUpdateProcessor.DoCheckForUnaddressedDevices();
      }
    }

    /// <summary>
    /// Scans from the end, so when several entries share an address the most recently added one is
    /// returned. Returns null if none matches.
    /// </summary>
    public DaliRealDevice GetByShortAddress(DaliProtocolType protocolType, byte shortAddress)
    {
      for (int i = DeviceList.Count - 1; i >= 0; i--)
      {
        if (i >= DeviceList.Count) { continue; }
        var device = DeviceList[i];
        if (device == null) { continue; }
        if (device.ProtocolType != protocolType) { continue; }
        if (device.PropObjShortAddress.Value != shortAddress) { continue; }
        return device;
      }
      return null;
    }

    /// <summary>
    /// Devices without a config carry Guid.Empty after Add, so passing Guid.Empty returns the last
    /// such device in the list.
    /// </summary>
    public DaliRealDevice GetByDeviceId(Guid deviceId)
    {
      for (int i = DeviceList.Count - 1; i >= 0; i--)
      {
        if (i >= DeviceList.Count) { continue; }
        var device = DeviceList[i];
        if (device == null) { continue; }
        if (device.DeviceId != deviceId) { continue; }
        return device;
      }
      return null;
    }

    /// <summary>
    /// Only DaliAddressType.Single can produce true. Every other address type returns false
    /// regardless of the list contents.
    /// </summary>
    public bool IsDevicePresent(DaliProtocolType protocolType, DaliAddressType addressType, byte shortAddress)
    {
      for (int i = DeviceList.Count - 1; i >= 0; i--)
      {
        if (i >= DeviceList.Count) { continue; }
        var device = DeviceList[i];
        if (device?.ProtocolType != protocolType) { continue; }
        if ((addressType == DaliAddressType.Single) && device.IsSingleShortAddress(shortAddress))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Uses the same address matching as command interpretation. For example, Broadcast updates
    /// every device of the given protocol type with the source property.
    /// </summary>
    public void UpdateProperty(DaliProtocolType protocolType, DaliAddressType addressType, byte address, DaliBaseProperty sourceProperty)
    {
      if (sourceProperty == null) { throw new ArgumentNullException(nameof(sourceProperty)); }
      foreach (var device in DeviceList)
      {
        if (!IsThisDeviceAddressedBy(device, protocolType, addressType, address)) { continue; }
        device.UpdateProperty(sourceProperty);
      }
    }

    /// <summary>
    /// Returns the lowest short address from the start value up to 63 that has no device of this
    /// type, or 255 when there is none. For example, with devices at 0, 1 and 3 and a start of 0,
    /// it returns 2. A start of 64 or more returns 255 at once.
    /// </summary>
    public byte GetNextUnaddressedDevice(DaliProtocolType protocolType, byte startAtShortAddress)
    {
      for (var shortAddress = startAtShortAddress; shortAddress < 64; shortAddress++)
      {
        var device = GetByShortAddress(protocolType, shortAddress);
        if (device == null)
        {
          return shortAddress;
        }
      }
      return 255;
    }

    /// <summary>
    /// Like GetNextUnaddressedDevice, but an occupied address also qualifies when its device's
    /// VarVarInitialiseState is Enabled.
    /// </summary>
    public byte GetNextAdressableShortAddress(DaliProtocolType protocolType, byte startAtShortAddress)
    {
      for (var shortAddress = startAtShortAddress; shortAddress < 64; shortAddress++)
      {
        var device = GetByShortAddress(protocolType, shortAddress);
        if (device == null)
        {
          return shortAddress;
        }
        if (device.VarVarInitialiseState == DaliRealDevice.InitialisationState.Enabled)
        {
          return shortAddress;
        }
      }
      return 255;
    }

    /// <summary>
    /// Walks the list in insertion order, not address order. It returns the first device of the
    /// type whose address lies between the start value and 63 and whose
    /// AreMemoryBanksInitializedRead equals the flag, which need not be the lowest such address.
    /// </summary>
    public DaliRealDevice GetNextDeviceByMemoryBankIsInitializedRead(DaliProtocolType protocolType, byte startAtShortAddress, bool isInitializedRead)
    {
      for (int i = 0; i < DeviceList.Count; i++)
      {
        if (i >= DeviceList.Count) { break; }
        var device = DeviceList[i];
        if (device?.ProtocolType != protocolType) { continue; }
        if (device.PropObjShortAddress.Value < startAtShortAddress) { continue; }
        if (device.PropObjShortAddress.Value >= 64) { continue; }
        if (device.AreMemoryBanksInitializedRead != isInitializedRead) { continue; }
        return device;
      }
      return null;
    }

    /// <summary>
    /// Tries five stages in order and returns the first hit. First, online devices with queued jobs
    /// and ReloadDeviceTypeSettings set. Second, any online device with queued jobs. Third, online
    /// devices with instant property updates. Fourth, devices with priority properties or
    /// memory-bank writes. Fifth, devices whose state check is due. Each stage starts at
    /// currentDeviceIndex (0 if out of range), wraps around and visits each index once. The chosen
    /// index is written back, not advanced past.
    /// </summary>
    public DaliRealDevice GetNextMostImportantUpdateDevice(ref int currentDeviceIndex, DaliProtocolType protocolType,
      DaliBaseProperty.UpdatePriority priority, out PreferredUpdateMode preferredUpdate)
    {
      preferredUpdate = PreferredUpdateMode.AllUpdateable;
      if (DeviceList.Count == 0) { return null; }
      DaliRealDevice nextUpdateableDevice = null;
      var currentDeviceListIndex = CheckInitialDeviceIndex(currentDeviceIndex);

      //check job queue of devices that reload their device type settings first
      for (int i = 0; i < DeviceList.Count; i++)
      {
        // Wraps the index to the start of the list so that the search covers the devices before
        // the starting index too.
        if (currentDeviceListIndex >= DeviceList.Count) { currentDeviceListIndex = 0; }
        if (currentDeviceListIndex >= DeviceList.Count) { break; }
        var pDevice = DeviceList[currentDeviceListIndex];
        // The first two stages do not filter by protocolType; any online device of any type can be
        // chosen.
        if (pDevice?.IsOnline == true && pDevice.UpdateJobQueue.Count > 0 && pDevice.ReloadDeviceTypeSettings)
        {
          nextUpdateableDevice = pDevice;
          currentDeviceIndex = currentDeviceListIndex;
          preferredUpdate = PreferredUpdateMode.OnlyJobQueue;
          break;
        }
        currentDeviceListIndex++;
      }

      if (nextUpdateableDevice != null) { return nextUpdateableDevice; }

      //check job queue of all devices second
      currentDeviceListIndex = CheckInitialDeviceIndex(currentDeviceIndex);

      for (int i = 0; i < DeviceList.Count; i++)
      {
        if (currentDeviceListIndex >= DeviceList.Count) { currentDeviceListIndex = 0; }
        if (currentDeviceListIndex >= DeviceList.Count) { break; }
        var pDevice = DeviceList[currentDeviceListIndex];
        if (pDevice?.IsOnline == true && pDevice.UpdateJobQueue.Count > 0)
        {
          nextUpdateableDevice = pDevice;
          currentDeviceIndex = currentDeviceListIndex;
          preferredUpdate = PreferredUpdateMode.OnlyJobQueue;
          break;
        }
        currentDeviceListIndex++;
      }

      if (nextUpdateableDevice != null) { return nextUpdateableDevice; }

      //check for queued instant updates
      currentDeviceListIndex = CheckInitialDeviceIndex(currentDeviceIndex);

      for (int i = 0; i < DeviceList.Count; i++)
      {
        if (currentDeviceListIndex >= DeviceList.Count) { currentDeviceListIndex = 0; }
        if (currentDeviceListIndex < DeviceList.Count &&
          HasDeviceAnyInstantPropertyUpdate(DeviceList[currentDeviceListIndex], protocolType))
        {
          nextUpdateableDevice = DeviceList[currentDeviceListIndex];
          currentDeviceIndex = currentDeviceListIndex;
          preferredUpdate = PreferredUpdateMode.JobQueueAndInstantUpdate;
          break;
        }
        currentDeviceListIndex++;
      }

      //every device has been checked for queued instant update
      if (nextUpdateableDevice != null) { return nextUpdateableDevice; }


      // Throttle for the costlier stages. Until the timer expires, the call returns null without
      // checking priority properties or state checks, although the first three stages still run on
      // every call.
      if (_nextPropertyCheckInMicros > HighResolutionCounter.Microseconds) { return null; }

      currentDeviceListIndex = CheckInitialDeviceIndex(currentDeviceIndex);

      for (int i = 0; i < DeviceList.Count; i++)
      {
        if (currentDeviceListIndex >= DeviceList.Count) { currentDeviceListIndex = 0; }
        if (currentDeviceListIndex < DeviceList.Count &&
          HasDeviceAnyPriorityUpdateProperty(DeviceList[currentDeviceListIndex], protocolType, priority, true))
        {
          nextUpdateableDevice = DeviceList[currentDeviceListIndex];
          currentDeviceIndex = currentDeviceListIndex;
          break;
        }
        currentDeviceListIndex++;
      }
      if (nextUpdateableDevice != null) { return nextUpdateableDevice; }


      currentDeviceListIndex = CheckInitialDeviceIndex(currentDeviceIndex);

      for (int i = 0; i < DeviceList.Count; i++)
      {
        if (currentDeviceListIndex >= DeviceList.Count) { currentDeviceListIndex = 0; }
        // The index was wrapped just above, so it is within range when the device is read.
        var updateDevice = DeviceList[currentDeviceListIndex];
        if (currentDeviceListIndex < DeviceList.Count &&
          NeedsDeviceStateCheck(updateDevice))
        {
          nextUpdateableDevice = updateDevice;
          // The interval passed to the device grows with the list size: below 20 devices it is
          // 180, below 40 it is 270, and 360 otherwise.
          updateDevice.PrepareReadStateProperty(GetCurrentDeviceStateUpdateIntervalTime());
          currentDeviceIndex = currentDeviceListIndex;
          preferredUpdate = PreferredUpdateMode.OnlyOfflineProperties;
          break;
        }
        // Online devices passed over without a due state check have IsWaitForUpdate cleared. The
        // scan stops at the first due device, so devices after it keep their flag.
        if (DeviceList[currentDeviceListIndex]?.IsOnline == true) { DeviceList[currentDeviceListIndex].IsWaitForUpdate = false; }
        currentDeviceListIndex++;
      }

      if (nextUpdateableDevice == null)
      {
        // When nothing qualifies, the fourth and fifth stages are deferred by 500 ms from the
        // current counter value.
        _nextPropertyCheckInMicros = TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, 500L);
      }

      return nextUpdateableDevice;
    }

    /// <summary>
    /// Counts duplicate entries as well, so a result above 1 means several list entries share this
    /// protocol type and short address.
    /// </summary>
    public int CountDevicesByShortAddress(DaliProtocolType protocolType, byte shortAddress)
    {
      var count = 0;
      foreach (var device in DeviceList)
      {
        if (device.ProtocolType != protocolType) { continue; }
        if (device.PropObjShortAddress.Value != shortAddress) { continue; }
        count++;
      }
      return count;
    }

    public int CountDevicesByProtocolType(DaliProtocolType protocolType)
    {
      var count = 0;
      foreach (var device in DeviceList)
      {
        if (device.ProtocolType != protocolType) { continue; }
        count++;
      }
      return count;
    }

    public int CountAddressedDevicesByProtocolType(DaliProtocolType protocolType)
    {
      var count = 0;
      foreach (var device in DeviceList)
      {
        if (device.ProtocolType != protocolType) { continue; }
        // Devices for which IsUnaddressed returns true are excluded, so the result can be lower
        // than CountDevicesByProtocolType.
        if (device.IsUnaddressed()) { continue; }
        count++;
      }
      return count;
    }

    #endregion public

    #region interface IDaliPropertyObserver
    /// <summary>
    /// Stamps the line number and engine id onto the event before forwarding it, so devices need
    /// not know their line. A null argument is ignored.
    /// </summary>
    public void OnPropertyValueChanged(DaliDevicePropertyEventArgs e)
    {
      if (e == null) { return; }
      e.LineNo = LineEngine.LineNo;
      e.LineEngineId = LineEngine.Id;
      LineEngine.FireDevicePropertyChangedEvent(e);
    }

    public void OnDeviceStateChanged(DaliProtocolType protocolType, byte shortAddress, DaliDeviceState deviceState,
      bool isCollisionDetected, bool hasConfig, Guid deviceId, DaliDeviceType deviceType)
    {
      // The removal path fires its own login-failed and RemoveDevice events for each matching
      // entry, which is why no separate event is fired here.
      if (RemoveOfflineDevicesWithoutConfig && deviceState == DaliDeviceState.Offline && !hasConfig)
      {
        RemoveByShortAddress(protocolType, shortAddress, true);
        return;
      }
      // Only Online maps to login success. Every other state, including any state other than
      // Offline, is reported as login failed.
      LineEngine.FireDevicesChangedEvent(new DaliDevicesEventArgs(
          deviceState == DaliDeviceState.Online ? DaliDevicesEventArgs.DevicesEventType.CommunicationLoginSuccess : DaliDevicesEventArgs.DevicesEventType.CommunicationLoginFailed,
          LineEngine.Id, deviceId, LineEngine.LineNo, protocolType, shortAddress, deviceType, isCollisionDetected, 255));
    }

    public void OnDeviceCollisionDetectedChanged(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType deviceType,
      bool isCollisionDetected)
    {
      LineEngine.FireDevicesChangedEvent(new DaliDevicesEventArgs(
          DaliDevicesEventArgs.DevicesEventType.IsCollisionDetectedChanged,
          LineEngine.Id, deviceId, LineEngine.LineNo, protocolType, shortAddress, deviceType, isCollisionDetected, 255));
    }
    #endregion interface IDaliPropertyObserver

    /// <summary>
    /// Each free count is 64 minus the used count, clamped at 0. For example, 10 used ballast
    /// addresses give 54 free, and 70 entries (possible with duplicates or simulator devices) give
    /// 0.
    /// </summary>
    public void CountFreeShortAddresses(out int freeBallastShortAddresses, out int freeSyrovioInputShortAddresses, out int freeDaliInputShortAddresses)
    {
      LineEngine.Devices.CountUsedShortAddresses(out var usedBallastShortAddresses, out var usedSyrovioInputShortAddresses, out var usedDaliInputShortAddresses);

      freeBallastShortAddresses = usedBallastShortAddresses >= 64 ? 0 : 64 - usedBallastShortAddresses;
      freeSyrovioInputShortAddresses = usedSyrovioInputShortAddresses >= 64 ? 0 : 64 - usedSyrovioInputShortAddresses;
      freeDaliInputShortAddresses = usedDaliInputShortAddresses >= 64 ? 0 : 64 - usedDaliInputShortAddresses;
    }

    /// <summary>
    /// Counts list entries, not distinct addresses, so duplicates count once each. Protocol types
    /// other than the three listed are not counted.
    /// </summary>
    public void CountUsedShortAddresses(out int usedBallastShortAddresses, out int usedSyrovioInputShortAddresses, out int usedDaliInputShortAddresses)
    {
      usedBallastShortAddresses = 0;
      usedSyrovioInputShortAddresses = 0;
      usedDaliInputShortAddresses = 0;

      foreach (var device in DeviceList)
      {
        switch (device.ProtocolType)
        {
          case DaliProtocolType.DaliStandard: usedBallastShortAddresses++; break;
          case DaliProtocolType.SyrovioInput: usedSyrovioInputShortAddresses++; break;
          case DaliProtocolType.DaliInput: usedDaliInputShortAddresses++; break;
        }
      }
    }
    #endregion Methods

    #region internal Methods

    internal void SetIsScanConfirmedByProtocolType(DaliProtocolType protocolType, bool isScanConfirmed)
    {
      foreach (var device in DeviceList)
      {
        if (device.ProtocolType == protocolType) { device.IsScanConfirmed = isScanConfirmed; }
      }
    }

    internal void SetDevicesReloadDeviceTypeSettings(DaliProtocolType protocolType, bool reloadDeviceTypeSetting)
    {
      foreach (var device in DeviceList.Where(device => device.ProtocolType == protocolType))
      {
        device.ReloadDeviceTypeSettings = reloadDeviceTypeSetting;
      }
    }

    /// <summary>
    /// Removes devices of the type that are neither scan-confirmed nor configured. Add sets
    /// IsScanConfirmed to true for each non-simulator device it receives. A device not re-added
    /// since SetIsScanConfirmedByProtocolType cleared the flag therefore goes through RemoveAt
    /// unless it has a config. Simulator devices start unconfirmed.
    /// </summary>
    internal void EvaluateIsScanConfirmed(DaliProtocolType protocolType)
    {

      // Walks backwards because RemoveAt shortens the list.
      for (int i = DeviceList.Count - 1; i >= 0; i--)
      {
        var device = LineEngine.Devices.DeviceList[i];
        if (device?.ProtocolType != protocolType) { continue; }
        if (device.IsScanConfirmed) { continue; }
        if (device.HasConfig) { continue; }
        RemoveAt(i, true);
      }
    }

    internal void PeriodicUpdate()
    {
      for (int i = 0; i < DeviceList.Count; i++)
      {
        // Each device gets this collection so that its periodic work can reach the other devices
        // and the line engine.
        DeviceList[i].PeriodicUpdate(this);
      }
    }

    /// <summary>
    /// Dispatches the interpretation in list order to every device its address reaches. A device
    /// whose ExecuteInterpretation returns false stops the dispatch for the remaining devices. Any
    /// device can set the shared flag, and if one does, every device in the list, addressed or not,
    /// has ResetEnabledDeviceType called.
    /// </summary>
    internal void ExecuteCommandInterpretation(DaliCommandInterpretation interpretation)
    {
      if (interpretation == null) { throw new ArgumentNullException(nameof(interpretation)); }
      var hasToResetRandomDevice = false;
      foreach (var device in DeviceList)
      {
        if (device == null) { continue; }
        if (!IsThisDeviceAddressedBy(device, interpretation.ProtocolType, interpretation.AddressType, interpretation.Address)) { continue; }
        if (!device.ExecuteInterpretation(interpretation, this, ref hasToResetRandomDevice)) { break; }
      }
      if (hasToResetRandomDevice)
      {
        foreach (var device in DeviceList)
        {
          device?.ResetEnabledDeviceType();
        }
      }
    }
    #endregion internal Methods

    #region private Methods

    /// <summary>
    /// Any stale or negative index, for example one left over after removals shrank the list,
    /// restarts the round-robin at 0.
    /// </summary>
    private int CheckInitialDeviceIndex(int currentDeviceIndex)
    {
      if (currentDeviceIndex < 0 || currentDeviceIndex >= DeviceList.Count)
      {
        currentDeviceIndex = 0;
      }
      return currentDeviceIndex;
    }

    private long GetCurrentDeviceStateUpdateIntervalTime()
    {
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

    private static bool IsThisDeviceAddressedBy(DaliRealDevice device, DaliProtocolType protocolType, DaliAddressType addressType, byte address)
    {
      // A null device or a device of another protocol type never matches. NotDefined,
      // OwnProtocolTypeAdressType and HighByteAdressType also never match, while Broadcast matches
      // every device of the type.
      if (device?.ProtocolType != protocolType) { return false; }

      var result = false;
      switch (addressType)
      {
        case DaliAddressType.NotDefined:
          // ignored
          break;

        case DaliAddressType.Unaddressed:
          if (device.IsUnaddressed())
          {
            result = true;
          }
          break;

        case DaliAddressType.Single:
          if (device.IsSingleShortAddress(address))
          {
            result = true;
          }
          break;

        case DaliAddressType.Group:
          if (device.IsMemberOfGroup(address))
          {
            result = true;
          }
          break;

        case DaliAddressType.Broadcast:
          result = true;
          break;

        // Matches exactly the devices that Unaddressed does not, so together the two cover every
        // device of the protocol type.
        case DaliAddressType.AnyAdressed:
          if (!device.IsUnaddressed())
          {
            result = true;
          }
          break;

        case DaliAddressType.OwnProtocolTypeAdressType:
          // ignored
          break;

        case DaliAddressType.HighByteAdressType:
          // ignored
          break;
      }
      return result;
    }

    private static bool HasDeviceAnyInstantPropertyUpdate(DaliRealDevice device,
      DaliProtocolType protocolType)
    {
      if (device == null) { return false; }
      if (!device.IsOnline) { return false; }
      // The type filter applies only to these three protocol types. Any other protocolType value
      // lets devices of every type through.
      if (protocolType == DaliProtocolType.DaliStandard || protocolType == DaliProtocolType.SyrovioInput || protocolType == DaliProtocolType.DaliInput)
      {
        if (device.ProtocolType != protocolType) { return false; }
      }
      return device.Properties.HasAnyInstantPropertyUpdate();
    }

    private static bool HasDeviceAnyPriorityUpdateProperty(DaliRealDevice device, DaliProtocolType protocolType,
      DaliBaseProperty.UpdatePriority priority, bool includeHigherPriorities)
    {
      if (device == null) { return false; }
      if (!device.IsOnline) { return false; }
      if (protocolType == DaliProtocolType.DaliStandard || protocolType == DaliProtocolType.SyrovioInput ||
        protocolType == DaliProtocolType.DaliInput)
      {
        if (device.ProtocolType != protocolType) { return false; }
      }
      // Pending memory-bank writes qualify the device whatever priority is asked for. The priority
      // argument only applies to the property check.
      return device.AreThereMemoryBanksWriteTasks ||
             device.Properties.HasAnyPriorityUpdateProperty(priority, includeHigherPriorities);
    }

    private static bool NeedsDeviceStateCheck(DaliRealDevice device)
    {
      if (device == null) { return false; }
      // The check is due once the stored time is strictly earlier than the current counter value.
      // A null device is never due.
      return device.NextStatusCheck < HighResolutionCounter.Microseconds;
    }
    #endregion private Methods
  }
}
