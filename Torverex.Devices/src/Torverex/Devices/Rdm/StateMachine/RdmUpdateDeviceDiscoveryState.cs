namespace Torverex.Devices.Rdm.StateMachine
{
  using System;
  using System.Collections.Generic;

  using Torverex.Contracts.Internal.Rdm;
  using Torverex.Contracts.Internal.Rdm.Enum;
  using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
  using Torverex.Devices.Rdm.Enum;
  using Torverex.Devices.Rdm.Logic;
  using Torverex.Devices.Rdm.Logic.Args;
  using Torverex.Devices.Rdm.Model;
  using Torverex.Devices.Rdm.Model.AttributeDefinitions;
  using Torverex.Devices.Rdm.Model.RunTimeModel;
  using Torverex.Devices.Rdm.Structs;

  /// <summary>
  /// Update discovery state for a device or subdevice.
  /// </summary>
  internal class RdmUpdateDeviceDiscoveryState : RdmCompleteDeviceDiscoveryState
  {
    /// <summary>
    /// Stores previously known devices that were detected again.
    /// </summary>
    private readonly HashSet<RdmUniqueId> _devicesFound = new HashSet<RdmUniqueId>();

    /// <summary>
    /// Stores known subdevice indices of a reconnected (root) device.
    /// </summary>
    private readonly Queue<ushort> _knownSubDeviceIndices = new Queue<ushort>();

    /// <summary>
    /// Stores known subdevice indices of a device before discovery starts (if available).
    /// </summary>
    private readonly HashSet<ushort> _subDeviceIndicesBeforeScan = new HashSet<ushort>();

    /// <summary>
    /// Stores subdevice indices of a device that were discovered during the scan.
    /// </summary>
    private readonly HashSet<ushort> _subDeviceIndicesAfterScan = new HashSet<ushort>();

    /// <summary>
    /// Indicates that device was reconnected.
    /// </summary>
    private bool _deviceWasLost;

    /// <summary>
    /// Indicates that a full device discovery shall be performed (which is the case when device info has been changed during the reconnect).
    /// </summary>
    private bool _doFullDiscovery;

    /// <summary>
    /// Indicates that the current instance has been disposed.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="RdmUpdateDeviceDiscoveryState"/> class.
    /// </summary>
    /// <param name="portDevice">the RDM port device</param>
    public RdmUpdateDeviceDiscoveryState(RdmPortDevice portDevice)
      : base(portDevice)
    {
      RdmDeviceDiscoveryEvent += OnRdmDeviceDiscoveryEvent;
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public override void Dispose()
    {
      if (_isDisposed)
      {
        return;
      }

      _isDisposed = true;

      base.Dispose();

      RdmDeviceDiscoveryEvent -= OnRdmDeviceDiscoveryEvent;
    }

    /// <summary>
    /// Analyzes an acknowledgement response.
    /// </summary>
    /// <param name="response">the RDM response</param>
    /// <param name="rdmMessage">the RDM message</param>
    /// <param name="request">the RDM request</param>
    protected override void HandleAckResponse(RdmResponse response, RdmMessage rdmMessage, RdmRequest request)
    {
      if (!IsKnownRootDevice(_currentDevice))
      {
        base.HandleAckResponse(response, rdmMessage, request);
        return;
      }

      ushort responseSubDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(rdmMessage.SubDeviceIndex) : rdmMessage.SubDeviceIndex;

      if (responseSubDeviceIndex == 0) // we are talking with the root device itself
      {
        if (rdmMessage.ParameterId == RdmParameterId.DiscoveryMute)
        {
          _doFullDiscovery = false;
          OnRootDeviceStillPresent(_currentDevice);
        }
        else if (rdmMessage.ParameterId == RdmParameterId.DeviceInfo)
        {
          _doFullDiscovery = IsFullDeviceDiscoveryNeeded(_currentDevice, response);
          if (_doFullDiscovery || _deviceWasLost)
          {
            OnRootDeviceDiscovered(_currentDevice);
            base.HandleAckResponse(response, rdmMessage, request);
          }
          else
          {
            CheckNextKnownSubDevice(); // root device info confirmed, next subdevice if there are any
          }
        }
        else
        {
          base.HandleAckResponse(response, rdmMessage, request);
        }

        return;
      }

      // the command is for a subdevice
      if (rdmMessage.ParameterId == RdmParameterId.DeviceInfo)
      {
        if (IsKnownSubDevice(_currentDevice, responseSubDeviceIndex) && !_doFullDiscovery)
        {
          RaiseSubDeviceDiscoveryCompleted(responseSubDeviceIndex);
          OnSubDeviceStillPresent(_currentDevice, responseSubDeviceIndex);
          CheckNextKnownSubDevice();
        }
        else
        {
          base.HandleAckResponse(response, rdmMessage, request);
        }
      }
      else
      {
        base.HandleAckResponse(response, rdmMessage, request);
      }
    }

    /// <summary>
    /// Analyzes a no acknowledgement response.
    /// </summary>
    /// <param name="response">the RDM response</param>
    /// <param name="rdmMessage">the RDM message</param>
    /// <param name="request">the RDM request</param>
    protected override void HandleNoAcknowledgeResponse(RdmResponse response, RdmMessage rdmMessage, RdmRequest request)
    {
      if (rdmMessage.ParameterId == RdmParameterId.DeviceInfo && _subDeviceIndicesBeforeScan.Count > 0)
      {
        ushort responseSubDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(rdmMessage.SubDeviceIndex) : rdmMessage.SubDeviceIndex;
        if (_subDeviceIndicesBeforeScan.Contains(responseSubDeviceIndex))
        {
          CheckNextKnownSubDevice();
        }
      }

      base.HandleNoAcknowledgeResponse(response, rdmMessage, request);
    }

    /// <summary>
    /// Raised when a root device has successfully been discovered completely.
    /// </summary>
    /// <param name="currentDevice">the root device</param>
    protected override void OnRootDeviceDiscovered(RdmUniqueId currentDevice)
    {
      _deviceWasLost = false;
      _devicesFound.Add(currentDevice);

      RdmModelElementId deviceModelId = currentDevice.ToRootDeviceModelElementId(PortDevice);
      RdmModelManager.RunTimeModel.GetTopologyElement(deviceModelId)?.Cleanup();

      base.OnRootDeviceDiscovered(currentDevice);
    }

    /// <summary>
    /// Raised when an RDM discovery range request was timed out.
    /// </summary>
    /// <param name="bounds">the discovery range</param>
    protected override void OnRdmDiscoveryRangeTimeout(RdmDiscoveryBounds bounds)
    {
      if (bounds.AreBoundsEqual && _devicesFound.Contains(bounds.Lower) && IsKnownRootDevice(bounds.Lower))
      {
        RaiseRdmDeviceLost(new RdmDeviceLostEventArgs(new RdmIdentifier(bounds.Lower, null), PortDevice));
      }
    }

    /// <summary>
    /// Performs application-defined tasks when device discovery is completed.
    /// </summary>
    protected override void RaiseDiscoveryCompleted()
    {
      ResetState();
      base.RaiseDiscoveryCompleted();
    }

    /// <summary>
    /// Removes an RDM device from the model if a device is lost.
    /// </summary>
    /// <param name="identifier">the RDM identifier of the device</param>
    internal void RemoveRdmDevice(RdmIdentifier identifier)
    {
      if (!identifier.IsRootDevice)
      {
        return;
      }

      _devicesFound.Remove(identifier.RdmUniqueId);

      // now check if there are subdevices to this root device
      RdmModelElementId deviceModelId = identifier.ToRootDeviceModelElementId(PortDevice.RdmControllerDevice.Guid, PortDevice.PortId);
      RdmTopologyElement deviceElement = RdmModelManager.RunTimeModel.GetTopologyElement(deviceModelId);
      if (deviceElement != null)
      {
        var lostSubdevices = new List<RdmIdentifier>();
        foreach (IRdmTopologyElementId id in deviceElement.ReadOnlyChildrenCollection.Keys)
        {
          if (id.TargetModelElement == RdmModelElementTarget.SubDevice)
          {
            var subDeviceIdentifier = new RdmIdentifier(identifier.RdmUniqueId, id.SubDeviceIndex);
            lostSubdevices.Add(subDeviceIdentifier);
          }
        }

        // the sub-element will be removed in event handler after it has been replaced in the controller settings
        foreach (RdmIdentifier lostSubdevice in lostSubdevices)
        {
          RaiseRdmDeviceLost(new RdmDeviceLostEventArgs(lostSubdevice, PortDevice));
        }
      }
    }

    /// <summary>
    /// Sends a GetDeviceInfo command to the next known subdevice.
    /// </summary>
    private void CheckNextKnownSubDevice()
    {
      int subDeviceCount = 0;

      RdmModelElementId deviceModelId = _currentDevice.ToRootDeviceModelElementId(PortDevice);
      RdmElement deviceInfoElement = RdmModelManager.RunTimeModel.GetTopologyElement(deviceModelId)?.GetElement("DeviceInfo");
      if (deviceInfoElement?.GetAttribute(RdmStaticDefs.SubDeviceCount) is RdmUInt16Attribute deviceInfoCountAttribute)
      {
        subDeviceCount = deviceInfoCountAttribute.Value;
      }

      if (_knownSubDeviceIndices.Count > 0 && subDeviceCount > 0)
      {
        var subdeviceIndex = _knownSubDeviceIndices.Dequeue();

        RaiseRdmSubDeviceDiscoveryStarted(subdeviceIndex);

        // ask the subdevice for its info. The reply will be analyzed by the state machine during the update discovery.
        RdmRequestHelper.SendGetDeviceInfo(_currentDevice, PortDevice, subdeviceIndex);
      }
      else
      {
        RaiseRootDeviceDiscoveryCompleted();
        ContinueDiscovery();
      }
    }

    /// <summary>
    /// Raised when the root device is still present after a device has been reconnected.
    /// </summary>
    /// <param name="currentDevice">the root device</param>
    private void OnRootDeviceStillPresent(RdmUniqueId currentDevice)
    {
      _deviceWasLost = IsKnownRootDevice(currentDevice) && !_devicesFound.Contains(currentDevice);
      _devicesFound.Add(currentDevice);

      RaiseRootDeviceDiscoveryStarted();
      RaiseRdmRootDeviceRediscovered(new RdmRootDeviceRediscoveredEventArgs(PortDevice.RdmControllerDevice.Guid, PortDevice.PortId, new RdmIdentifier(currentDevice, null)));

      // now find any known subdevices
      RdmModelElementId deviceModelId = currentDevice.ToRootDeviceModelElementId(PortDevice);
      RdmTopologyElement deviceElement = RdmModelManager.RunTimeModel.GetTopologyElement(deviceModelId);
      _knownSubDeviceIndices.Clear();

      if (deviceElement != null)
      {
        foreach (RdmTopologyElement subdeviceElement in deviceElement.ReadOnlyChildrenCollection.Values)
        {
          IRdmTopologyElementId id = subdeviceElement.Id;
          if (id.TargetModelElement == RdmModelElementTarget.SubDevice && id.SubDeviceIndex.HasValue)
          {
            _knownSubDeviceIndices.Enqueue(id.SubDeviceIndex.Value);
          }
        }
      }

      // for subdevice detection
      _subDeviceIndicesAfterScan.Clear();
      _subDeviceIndicesBeforeScan.Clear();
      _subDeviceIndicesBeforeScan.UnionWith(_knownSubDeviceIndices);

      // ask the device for its info. The reply will be analyzed by the state machine during the update discovery.
      RdmRequestHelper.SendGetDeviceInfo(_currentDevice, PortDevice, 0);
    }

    /// <summary>
    /// Raised when a subdevice is still present after a device has been reconnected.
    /// </summary>
    /// <param name="currentDevice">the root device</param>
    /// <param name="subDeviceIndex">the subdevice index</param>
    private void OnSubDeviceStillPresent(RdmUniqueId currentDevice, ushort subDeviceIndex)
    {
    }

    /// <summary>
    /// Verifies whether a device id is already known in the model.
    /// </summary>
    /// <param name="id">the device id</param>
    /// <returns><c>true</c>, if the device is known in the model, otherwise <c>false</c></returns>
    private bool IsKnownRootDevice(RdmUniqueId id)
    {
      RdmModelElementId deviceModelId = id.ToRootDeviceModelElementId(PortDevice);
      return RdmModelManager.RunTimeModel.GetTopologyElement(deviceModelId) != null;
    }

    /// <summary>
    /// Verifies whether a device id + sub-device index pair is already known in the model.
    /// </summary>
    /// <param name="id">the device id</param>
    /// <param name="subDeviceIndex">the sub-device index</param>
    /// <returns><c>true</c>, if the sub-device is known in the model, otherwise <c>false</c></returns>
    private bool IsKnownSubDevice(RdmUniqueId id, ushort subDeviceIndex)
    {
      if (subDeviceIndex == 0)
      {
        return IsKnownRootDevice(id);
      }

      RdmModelElementId subDeviceModelId = id.ToRootDeviceModelElementId(PortDevice);
      subDeviceModelId.TargetModelElement = RdmModelElementTarget.SubDevice;
      subDeviceModelId.SubDeviceIndex = subDeviceIndex;
      return RdmModelManager.RunTimeModel.GetTopologyElement(subDeviceModelId) != null;
    }

    /// <summary>
    /// Verifies whether a full device discovery is needed.
    /// </summary>
    /// <param name="uniqueId">the unique id of the device</param>
    /// <param name="response">the device info response</param>
    /// <returns><c>true</c>, if a full discovery is needed, otherwise <c>false</c></returns>
    private bool IsFullDeviceDiscoveryNeeded(RdmUniqueId uniqueId, RdmResponse response)
    {
      RdmModelElementId rootDevicemodelId = uniqueId.ToRootDeviceModelElementId(PortDevice);
      RdmTopologyElement topologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(rootDevicemodelId);

      // If the device has triggered a full discovery, we have to perform a discovery anyway.
      var triggerAttribute = topologyElement?.GetAttribute("InternalInformation", "TriggerFullDiscovery") as RdmBoolAttribute;
      bool triggerFullDiscovery = triggerAttribute != null && triggerAttribute.Value;

      if (triggerFullDiscovery)
      {
        return true;
      }

      RdmElement deviceInfoElement = topologyElement?.GetElement("DeviceInfo");
      if (deviceInfoElement == null)
      {
        return true; // this should never happen
      }

      RdmRawDeviceInfo? devInfo = RdmModelHelper.ParseDeviceInfo(response);
      if (devInfo != null)
      {
        // Now compare the RDMDeviceModel with the DeviceInfo response
        bool isRdmRootDeviceDiscoveredCompletely = topologyElement.IsDiscoveredCompletely;
        uint subDeviceCount = 0;

        // Check if sub-device discovery was done completely for the root device model
        foreach (RdmTopologyElement subdeviceInfo in topologyElement.ReadOnlyChildrenCollection.Values)
        {
          IRdmTopologyElementId subDeviceId = subdeviceInfo.Id;
          if (subDeviceId.TargetModelElement == RdmModelElementTarget.SubDevice && subdeviceInfo.IsConnected)
          {
            subDeviceCount++;
            if (!subdeviceInfo.IsDiscoveredCompletely)
            {
              isRdmRootDeviceDiscoveredCompletely = false;
              break;
            }
          }
        }

        if (!isRdmRootDeviceDiscoveredCompletely)
        {
          Log.Info($"{uniqueId}: Incomplete device detected. Retrying device discovery ...");
          return true;
        }

        if (devInfo.Value.SubDeviceCount != subDeviceCount)
        {
          Log.Info($"{uniqueId}: The Sub-device count has changed. Restarting sub-device discovery ...");
          return true;
        }

        return !IsEqualDeviceInfo(deviceInfoElement, devInfo.Value);
      }

      return true;
    }

    /// <summary>
    /// Verifies whether the values of a device info element and a device info struct are equal.
    /// </summary>
    /// <param name="deviceInfoElement">the device info element</param>
    /// <param name="deviceInfo">the device info struct</param>
    /// <returns><c>true</c> if they are equal, otherwise <c>false</c></returns>
    private static bool IsEqualDeviceInfo(RdmElement deviceInfoElement, RdmRawDeviceInfo deviceInfo)
    {
      if (deviceInfoElement.Identifier != "DeviceInfo")
      {
        return false;
      }

      if (deviceInfoElement.GetAttribute("DeviceModelID") is RdmUInt16Attribute attr1 && attr1.Value != deviceInfo.DeviceModelId)
      {
        return false;
      }

      if (deviceInfoElement.GetAttribute("SoftwareVersionID") is RdmUInt32Attribute attr2 && attr2.Value != deviceInfo.SoftwareVersionId)
      {
        return false;
      }

      if (deviceInfoElement.GetAttribute(RdmStaticDefs.Dmx512Footprint) is RdmUInt16Attribute attr3 && attr3.Value != deviceInfo.DmxFootprint)
      {
        return false;
      }

      if (deviceInfoElement.GetAttribute(RdmStaticDefs.CurrentDmx512Personality) is RdmByteAttribute attr4 && attr4.Value != deviceInfo.CurrentPersonality)
      {
        return false;
      }

      if (deviceInfoElement.GetAttribute(RdmStaticDefs.Dmx512PersonalitiesCount) is RdmByteAttribute attr5 && attr5.Value != deviceInfo.PersonalityCount)
      {
        return false;
      }

      if (deviceInfoElement.GetAttribute(RdmStaticDefs.SubDeviceCount) is RdmUInt16Attribute attr6 && attr6.Value != deviceInfo.SubDeviceCount)
      {
        return false;
      }

      if (deviceInfoElement.GetAttribute("SensorCount") is RdmByteAttribute attr7 && attr7.Value != deviceInfo.SensorCount)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Raises the device discovery completed event.
    /// </summary>
    private void RaiseRootDeviceDiscoveryCompleted()
    {
      var deviceModelElementId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.RootDevice)
      {
        PortId = PortDevice.PortId,
        ManufacturerId = _currentDevice.ManufacturerId,
        DeviceId = _currentDevice.DeviceId
      };

      RaiseDeviceDiscoveryCompleted(RdmModelManager.RunTimeModel.GetTopologyElement(deviceModelElementId), PortDevice, DiscoveryType.UpdateDiscovery, _deviceWasLost);
    }

    /// <summary>
    /// Raises the device discovery started event.
    /// </summary>
    private void RaiseRootDeviceDiscoveryStarted()
    {
      var deviceModelElementId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.RootDevice)
      {
        PortId = PortDevice.PortId,
        ManufacturerId = _currentDevice.ManufacturerId,
        DeviceId = _currentDevice.DeviceId
      };

      RaiseDeviceDiscoveryStarted(RdmModelManager.RunTimeModel.GetTopologyElement(deviceModelElementId), PortDevice, DiscoveryType.UpdateDiscovery, _deviceWasLost);
    }

    /// <summary>
    /// Raises the sub-device discovery started event.
    /// </summary>
    private void RaiseRdmSubDeviceDiscoveryStarted(ushort subDeviceIndex)
    {
      var deviceModelElementId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.SubDevice)
      {
        PortId = PortDevice.PortId,
        ManufacturerId = _currentDevice.ManufacturerId,
        DeviceId = _currentDevice.DeviceId,
        SubDeviceIndex = subDeviceIndex
      };

      RaiseDeviceDiscoveryStarted(RdmModelManager.RunTimeModel.GetTopologyElement(deviceModelElementId), PortDevice, DiscoveryType.UpdateDiscovery, false);
    }

    /// <summary>
    /// Raises the sub-device discovery completed event.
    /// </summary>
    private void RaiseSubDeviceDiscoveryCompleted(ushort subDeviceIndex)
    {
      var deviceModelElementId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.SubDevice)
      {
        PortId = PortDevice.PortId,
        ManufacturerId = _currentDevice.ManufacturerId,
        DeviceId = _currentDevice.DeviceId,
        SubDeviceIndex = subDeviceIndex
      };

      RaiseDeviceDiscoveryCompleted(RdmModelManager.RunTimeModel.GetTopologyElement(deviceModelElementId), PortDevice, DiscoveryType.UpdateDiscovery, false);
    }

    /// <summary>
    /// Raises the sub device lost event.
    /// </summary>
    /// <param name="subdeviceIdx">the sub-device index</param>
    private void RaiseSubDeviceLostEvent(ushort subdeviceIdx)
    {
      RaiseRdmDeviceLost(new RdmDeviceLostEventArgs(new RdmIdentifier(_currentDevice, subdeviceIdx), PortDevice));
    }

    /// <summary>
    /// RDM device discovery event handler
    /// </summary>
    /// <param name="sender">the sender</param>
    /// <param name="rdmDeviceDiscoveryEventArgs">the event args</param>
    private void OnRdmDeviceDiscoveryEvent(object sender, RdmDeviceDiscoveryEventArgs rdmDeviceDiscoveryEventArgs)
    {
      if (rdmDeviceDiscoveryEventArgs.EventType != RdmDeviceDiscoveryEventType.DiscoveryCompleted)
      {
        return;
      }

      RdmModelElementId modelElementId = rdmDeviceDiscoveryEventArgs.Element.Id;
      if (modelElementId.IsSubDevice() && modelElementId.SubDeviceIndex.HasValue)
      {
        _subDeviceIndicesAfterScan.Add(modelElementId.SubDeviceIndex.Value);
      }
      else if (modelElementId.IsRootDevice())
      {
        _subDeviceIndicesBeforeScan.ExceptWith(_subDeviceIndicesAfterScan);
        foreach (ushort subDeviceIndex in _subDeviceIndicesBeforeScan)
        {
          if (subDeviceIndex != 0)
          {
            RaiseSubDeviceLostEvent(subDeviceIndex);
          }
        }
      }
    }
  }
}
