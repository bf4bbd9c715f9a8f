/*
 * Turns raw integer samples from a device's analog I/O interface into scaled double outputs, fires
 * underflow and overflow events, and forwards digital slot bitfields to a data port. Interface
 * event handlers copy each sample into a queue inside ExecuteAtomicaly and ask the owner to
 * schedule the block; RunInternal later drains the queues on the workflow side. The per-channel
 * port, flag and range lists are filled in creation order, so index i in every list belongs to the
 * same channel. GetDevice empties the queues, detaches from the current interface, attaches to the
 * first analog I/O interface of the live device and requests fresh input values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.Interfaces;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using Torverex.Contracts.Internal.EventArgs;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
  #region Runtime Block
  internal sealed class AnalogInputRuntimeBlock : InterfaceBasedRuntimeBlock<IAnalogIoInterface>
  {
    /// <summary>
    /// Holds (values, changed flags) pairs, written by the analog event handler and read by
    /// RunInternal, and touched only inside ExecuteAtomicaly because the two sides can run on
    /// different threads.
    /// </summary>
    private readonly Queue<Tuple<int[], bool[]>> _analogInputQueue;
    /// <summary>
    /// Holds (slot, bitfield) pairs; RunInternal only forwards Item2, so the slot number does not
    /// reach any port.
    /// </summary>
    private readonly Queue<Tuple<int, int>> _digitalInputQueue;

    private readonly RuntimeDataPort<long> _digitalInput;
    private readonly RuntimeBlockProperty<bool> _saturateProperty;

    /// <summary>
    /// The seven per-channel lists below are parallel; a sample with N values needs at least N
    /// entries in each before RunInternal will process it.
    /// </summary>
    private readonly List<RuntimeDataPort<double>> _analogValueOutputPorts;
    private readonly List<RuntimeEventOutPort> _valueUnderflowPorts;
    private readonly List<RuntimeEventOutPort> _valueOverflowPorts;
    /// <summary>
    /// Latches that make each underflow or overflow event fire once per excursion; a latch resets
    /// only when a changed value is back inside the source range.
    /// </summary>
    private readonly List<bool> _valueHasUnderflow;
    private readonly List<bool> _valueHasOverflow;

    private readonly List<Int64RuntimeBlockProperty> _minimumSourceValueProperties;
    private readonly List<Int64RuntimeBlockProperty> _maximumSourceValueProperties;
    private readonly List<DoubleRuntimeBlockProperty> _minimumTargetValueProperties;
    private readonly List<DoubleRuntimeBlockProperty> _maximumTargetValueProperties;

    public AnalogInputRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
      IBlockType blockType, IDevicesManager devicesManager, FunctionalInterfaceProvider interfaceProvider,
      IFunctionalInterfaceRepository<IAnalogIoInterface> interfaceRepository, Guid blockId,
      object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId)
      : base(owner, notifyInitialized, blockType, devicesManager, interfaceProvider, interfaceRepository, blockId,
      designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
    {
      _analogInputQueue = new Queue<Tuple<int[], bool[]>>();
      _digitalInputQueue = new Queue<Tuple<int, int>>();
      _digitalInput = GetPort<long, long>(Model.AnalogInputBlock.DigitalInputValue);
      _saturateProperty = GetProperty<bool, bool>(Model.AnalogInputBlock.PropertySaturate);

      _analogValueOutputPorts = new List<RuntimeDataPort<double>>();
      _valueUnderflowPorts = new List<RuntimeEventOutPort>();
      _valueOverflowPorts = new List<RuntimeEventOutPort>();
      _valueHasUnderflow = new List<bool>();
      _valueHasOverflow = new List<bool>();

      _minimumSourceValueProperties = new List<Int64RuntimeBlockProperty>();
      _maximumSourceValueProperties = new List<Int64RuntimeBlockProperty>();
      _minimumTargetValueProperties = new List<DoubleRuntimeBlockProperty>();
      _maximumTargetValueProperties = new List<DoubleRuntimeBlockProperty>();

      // Attaches to the target device straight away if it already has a live device.
      GetDevice();
    }

    /// <summary>
    /// Detaching the handlers stops the interface from queuing samples into a destroyed block.
    /// </summary>
    protected override void OnDestroy()
    {
      if (Interface != null)
      {
        Interface.AnalogValuesChanged -= HandleInterfaceAnalogValuesChanged;
        Interface.DigitalSlotValueChanged -= HandleInterfaceDigitalSlotValueChanged;
        SetInterface(null);
      }

      base.OnDestroy();
    }

    /// <summary>
    /// Drains the analog queue first and then the digital queue; it returns false only when a
    /// channel has a reversed source or target range.
    /// </summary>
    protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator,
      out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
    {
      waitingForBlocks = null;
      int inputValuesCount = 0;
      int digitalValuesCount = 0;

      // The counts are refreshed after every dequeue below, so samples that arrive while the run
      // is in progress are drained too.
      ExecuteAtomicaly(() =>
      {
        inputValuesCount = _analogInputQueue.Count;
        digitalValuesCount = _digitalInputQueue.Count;
      });

      while (inputValuesCount > 0)
      {
        Tuple<int[], bool[]> currentInputSet = null;

        ExecuteAtomicaly(() =>
        {
          // A sample whose ranges are not all present yet stays queued for a later run.
          if (!HasRangesFor(_analogInputQueue.Peek().Item1.Length))
          {
            inputValuesCount = 0;
            return;
          }
          currentInputSet = _analogInputQueue.Dequeue();
          inputValuesCount = _analogInputQueue.Count;
        });

        // A null set means the front sample was held back, and leaving the loop keeps it at the
        // head of the queue.
        if (currentInputSet == null)
        {
          break;
        }

        for (int inputCount = 0; inputCount < currentInputSet.Item1.Length; inputCount++)
        {
          //Trigger output ports if this value changed
          if (currentInputSet.Item2[inputCount])
          {
            int currentValue = currentInputSet.Item1[inputCount];
            long sourceMinimumValue = _minimumSourceValueProperties[inputCount].Value;
            long sourceMaximumValue = _maximumSourceValueProperties[inputCount].Value;
            double targetMinimumValue = _minimumTargetValueProperties[inputCount].Value;
            double targetMaximumValue = _maximumTargetValueProperties[inputCount].Value;

            // Linear map from the source range to the target range; for example, source 0 to 1000,
            // target 0.0 to 10.0 and a raw 250 give 250 / 1000 * 10 + 0 = 2.5.
            double valueToSet = ((double)(currentValue - sourceMinimumValue) / (sourceMaximumValue - sourceMinimumValue)
              * (targetMaximumValue - targetMinimumValue)) + targetMinimumValue;

            // With saturation on, a raw 1200 in that example maps to 12.0 and is clamped to 10.0;
            // with it off, 12.0 is passed through.
            if (_saturateProperty.Value)
            {
              if (valueToSet < targetMinimumValue)
              {
                valueToSet = targetMinimumValue;
              }
              if (valueToSet > targetMaximumValue)
              {
                valueToSet = targetMaximumValue;
              }
            }

            // The output is written before the range check, so a channel with a reversed range
            // still gets its value.
            _analogValueOutputPorts[inputCount].SetValueFromOwner(this, valueToSet);

            // Returning here ends the whole run, which leaves later channels, later analog samples
            // and the digital queue for a later run.
            if (sourceMinimumValue > sourceMaximumValue || targetMinimumValue > targetMaximumValue)
            {
              return false;
            }

            //Evaluate underflow
            if (currentValue < sourceMinimumValue)
            {
              if (!_valueHasUnderflow[inputCount])
              {
                _valueUnderflowPorts[inputCount].FireEvent();
                _valueHasUnderflow[inputCount] = true;
              }
            }
            else
            {
              _valueHasUnderflow[inputCount] = false;
            }

            //Evaluate overflow
            if (currentValue > sourceMaximumValue)
            {
              if (!_valueHasOverflow[inputCount])
              {
                _valueOverflowPorts[inputCount].FireEvent();
                _valueHasOverflow[inputCount] = true;
              }
            }
            else
            {
              _valueHasOverflow[inputCount] = false;
            }
          }
        }
      }

      // Each queued bitfield is written in order, so the port ends up holding the newest one.
      while (digitalValuesCount > 0)
      {
        Tuple<int, int> currentInputValue = null;

        ExecuteAtomicaly(() =>
        {
          currentInputValue = _digitalInputQueue.Dequeue();
          digitalValuesCount = _digitalInputQueue.Count;
        });

        _digitalInput.SetValueFromOwner(this, currentInputValue.Item2);
      }

      return true;
    }

    protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
    {
      // A new target can mean a different device, so the interface binding is rebuilt.
      base.OnTargetIdChanged(newTargetId, oldTargetId);

      GetDevice();
    }

    protected override void OnIsTargetValidChanged(bool isTargetValid)
    {
      base.OnIsTargetValidChanged(isTargetValid);

      if (isTargetValid)
      {
        GetDevice();
      }
      else
      {
        // Clearing the queues under the lock means no sample from the old target is processed
        // later.
        SetInterface(null);
        ExecuteAtomicaly(() =>
        {
          ClearInternalCollections();
        });
      }
    }

    protected override void OnLiveDeviceChanged(ILiveDevice oldDevice, ILiveDevice newDevice)
    {
      base.OnLiveDeviceChanged(oldDevice, newDevice);

      GetDevice();
    }

    private void ClearInternalCollections()
    {
      _analogInputQueue.Clear();
      _digitalInputQueue.Clear();
    }

    /// <summary>
    /// Any double data port counts as an analog output; other ports are sorted by the substring in
    /// their identifier, and each gets a new false latch at the same index so the flag list stays
    /// aligned.
    /// </summary>
    protected override void OnPortCreated(RuntimePort port)
    {
      base.OnPortCreated(port);

      var dataPort = port as RuntimeDataPort<double>;
      if (dataPort != null)
      {
        _analogValueOutputPorts.Add(dataPort);
      }
      else if (port.Identifier.Contains("Underflow"))
      {
        _valueUnderflowPorts.Add((RuntimeEventOutPort)port);
        _valueHasUnderflow.Add(false);
      }
      else if (port.Identifier.Contains("Overflow"))
      {
        _valueOverflowPorts.Add((RuntimeEventOutPort)port);
        _valueHasOverflow.Add(false);
      }
    }

    protected override void OnPortRemoved(RuntimePort port)
    {
      base.OnPortRemoved(port);

      // Removing the latch at the index of the removed port keeps the flags aligned with the
      // remaining ports.
      var dataPort = port as RuntimeDataPort<double>;
      if (dataPort != null)
      {
        RemovePortFromList(port, _analogValueOutputPorts);
      }
      else if (port.Identifier.Contains("Underflow"))
      {
        int index = RemovePortFromList(port, _valueUnderflowPorts);
        if (index >= 0 && index < _valueHasUnderflow.Count)
        {
          _valueHasUnderflow.RemoveAt(index);
        }
      }
      else if (port.Identifier.Contains("Overflow"))
      {
        int index = RemovePortFromList(port, _valueOverflowPorts);
        if (index >= 0 && index < _valueHasOverflow.Count)
        {
          _valueHasOverflow.RemoveAt(index);
        }
      }
    }

    protected override void OnPropertyCreated(RuntimeBlockProperty property)
    {
      base.OnPropertyCreated(property);

      // Identifiers that contain "Source" go into the Int64 lists and all others into the double
      // target lists; the casts throw InvalidCastException if a property has a different runtime
      // type.
      if (property.Identifier.Contains("Source"))
      {
        if (property.Identifier.Contains("Min"))
        {
          _minimumSourceValueProperties.Add((Int64RuntimeBlockProperty)property);
        }
        else if (property.Identifier.Contains("Max"))
        {
          _maximumSourceValueProperties.Add((Int64RuntimeBlockProperty)property);
        }
      }
      else
      {
        if (property.Identifier.Contains("Min"))
        {
          _minimumTargetValueProperties.Add((DoubleRuntimeBlockProperty)property);
        }
        else if (property.Identifier.Contains("Max"))
        {
          _maximumTargetValueProperties.Add((DoubleRuntimeBlockProperty)property);
        }
      }

      //Schedule the first execution of this block when the minimum number of
      //input values are present
      Tuple<int[], bool[]> sample = null;
      ExecuteAtomicaly(() =>
      {
        if (_analogInputQueue.Count > 0)
        {
          sample = _analogInputQueue.Peek();
        }
      });

      if (sample?.Item1.Length <= _minimumSourceValueProperties.Count &&
        sample.Item1.Length <= _maximumSourceValueProperties.Count &&
        sample.Item1.Length <= _minimumTargetValueProperties.Count &&
        sample.Item1.Length <= _maximumTargetValueProperties.Count)
      {
        Owner.ScheduleBlock(this);
      }
    }

    /// <summary>
    /// Scans from the end, removes the last entry whose identifier matches and returns its index,
    /// or -1 when none matches.
    /// </summary>
    private static int RemovePortFromList<T1>(RuntimePort property, List<T1> list) where T1 : RuntimePort
    {
      for (int count = list.Count - 1; count >= 0; count--)
      {
        RuntimePort currentPort = list[count];
        if (currentPort.Identifier.Equals(property.Identifier, StringComparison.InvariantCulture))
        {
          list.RemoveAt(count);
          return count;
        }
      }

      return -1;
    }

    /// <summary>
    /// Unlike RemovePortFromList, this removes every matching entry as well as any null entries.
    /// </summary>
    private static void RemovePropertyFromList<T1>(RuntimeBlockProperty property, List<T1> list) where T1 : RuntimeBlockProperty
    {
      for (int count = list.Count - 1; count >= 0; count--)
      {
        RuntimeBlockProperty currentProperty = list[count];
        if (currentProperty == null || currentProperty.Identifier.Equals(property.Identifier, StringComparison.InvariantCulture))
        {
          list.RemoveAt(count);
        }
      }
    }

    protected override void OnPropertyRemoved(RuntimeBlockProperty property)
    {
      base.OnPropertyRemoved(property);

      if (property.Identifier.Contains("Source"))
      {
        if (property.Identifier.Contains("Min"))
        {
          RemovePropertyFromList(property, _minimumSourceValueProperties);
        }
        else if (property.Identifier.Contains("Max"))
        {
          RemovePropertyFromList(property, _maximumSourceValueProperties);
        }
      }
      else
      {
        if (property.Identifier.Contains("Min"))
        {
          RemovePropertyFromList(property, _minimumTargetValueProperties);
        }
        else if (property.Identifier.Contains("Max"))
        {
          RemovePropertyFromList(property, _maximumTargetValueProperties);
        }
      }

      //Schedule the first execution of this block when the minimum number of
      //input values are present
      Tuple<int[], bool[]> sample = null;
      ExecuteAtomicaly(() =>
      {
        if (_analogInputQueue.Count > 0)
        {
          sample = _analogInputQueue.Peek();
        }
      });

      if (sample?.Item1.Length <= _minimumSourceValueProperties.Count &&
        sample.Item1.Length <= _maximumSourceValueProperties.Count &&
        sample.Item1.Length <= _minimumTargetValueProperties.Count &&
        sample.Item1.Length <= _maximumTargetValueProperties.Count)
      {
        Owner.ScheduleBlock(this);
      }
    }

    protected override void OnInterfaceAdded(IAnalogIoInterface ifc)
    {
      base.OnInterfaceAdded(ifc);

      ifc.AnalogValuesChanged += HandleInterfaceAnalogValuesChanged;
      ifc.DigitalSlotValueChanged += HandleInterfaceDigitalSlotValueChanged;

      SetInitialValues();
    }

    protected override void OnInterfaceRemoved(IAnalogIoInterface ifc)
    {
      base.OnInterfaceRemoved(ifc);

      ifc.AnalogValuesChanged -= HandleInterfaceAnalogValuesChanged;
      ifc.DigitalSlotValueChanged -= HandleInterfaceDigitalSlotValueChanged;
    }

    protected override void OnInterfaceConnected(IAnalogIoInterface ifc)
    {
      SetInitialValues();
    }

    internal override void ResumeAfterPause()
    {
      //Get rid of all previously stored values as the state could have changed
      ExecuteAtomicaly(() =>
      {
        while (_analogInputQueue.Count > 1)
        {
          _analogInputQueue.Dequeue();
        }

        while (_digitalInputQueue.Count > 1)
        {
          _digitalInputQueue.Dequeue();
        }
      });

      base.ResumeAfterPause();
    }

    private void GetDevice()
    {
      // Queued samples belong to the previous binding, so they are dropped before any rebinding.
      ExecuteAtomicaly(() =>
      {
        _analogInputQueue.Clear();
        _digitalInputQueue.Clear();
      });

      if (Interface != null)
      {
        Interface.AnalogValuesChanged -= HandleInterfaceAnalogValuesChanged;
        Interface.DigitalSlotValueChanged -= HandleInterfaceDigitalSlotValueChanged;
        SetInterface(null);
      }

      // Without a live device the block is left with no interface.
      if (Device?.LiveDevice != null)
      {
        //Try to get an interface from the device and subscribe to the AnalogValuesChanged event
        var interfaces = _interfaceProvider.GetFunctionalInterfaces(Device.LiveDevice);
        if (interfaces != null)
        {
          for (int count = 0; count < interfaces.Length; count++)
          {
            // Only the first analog I/O interface found is bound, because of the break.
            if (interfaces[count] is IAnalogIoInterface analogIoInterface)
            {
              analogIoInterface.AnalogValuesChanged += HandleInterfaceAnalogValuesChanged;
              analogIoInterface.DigitalSlotValueChanged += HandleInterfaceDigitalSlotValueChanged;
              SetInterface(analogIoInterface);
              SetInitialValues();
              break;
            }
          }
        }
      }
    }

    private void SetInitialValues()
    {
      // Does nothing while no interface is bound.
      Interface?.RefreshInputs();
    }

    /// <summary>
    /// For example, a 4-value sample with only 3 maximum target properties returns false, and that
    /// sample waits in the queue.
    /// </summary>
    private bool HasRangesFor(int valueCount)
    {
      return valueCount <= _minimumSourceValueProperties.Count &&
        valueCount <= _maximumSourceValueProperties.Count &&
        valueCount <= _minimumTargetValueProperties.Count &&
        valueCount <= _maximumTargetValueProperties.Count &&
        valueCount <= _analogValueOutputPorts.Count &&
        valueCount <= _valueUnderflowPorts.Count &&
        valueCount <= _valueOverflowPorts.Count;
    }

    /// <summary>
    /// Each digital change is queued and always schedules the block, with no range check.
    /// </summary>
    private void HandleInterfaceDigitalSlotValueChanged(object sender, DigitalSlotValueChangedEventArgs e)
    {
      var inputValues = new Tuple<int, int>(e.Slot, e.CurrentBitfield);

      ExecuteAtomicaly(() =>
      {
        _digitalInputQueue.Enqueue(inputValues);
      });

      Owner.ScheduleBlock(this);
    }

    private void HandleInterfaceAnalogValuesChanged(object sender, AnalogValuesChangedEventArgs e)
    {
      // The values are copied into new arrays, so the queued sample does not share the event
      // arguments' arrays.
      var inputValues = new int[e.CurrentValues.Length];
      var inputValuesChanged = new bool[e.IsValueChanged.Length];
      e.CurrentValues.CopyTo(inputValues, 0);
      e.IsValueChanged.CopyTo(inputValuesChanged, 0);

      //Provide sane data, the valua changed-array could not have the correct length
      if (inputValues.Length != inputValuesChanged.Length)
      {
        return;
      }

      // A sample is queued even when its ranges are missing; it is scheduled now only if they
      // exist, and otherwise OnPropertyCreated schedules it once enough properties exist.
      ExecuteAtomicaly(() =>
      {
        _analogInputQueue.Enqueue(new Tuple<int[], bool[]>(inputValues, inputValuesChanged));
      });

      if (HasRangesFor(inputValues.Length))
      {
        Owner.ScheduleBlock(this);
      }
    }
  }
  #endregion

  #region Runtime Block Factory
  /// <summary>
  /// Builds AnalogInputRuntimeBlock instances from the matching design-time blocks.
  /// </summary>
  internal sealed class AnalogInputRuntimeBlockFactory : InterfaceBasedRuntimeBlockFactory<IAnalogIoInterface>
  {
    public AnalogInputRuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow,
      FunctionalInterfaceProvider interfaceProvider, IFunctionalInterfaceRepository<IAnalogIoInterface> interfaceRepository)
      : base(Model.AnalogInputBlock.Type, devicesManager, designTimeWorkflow, interfaceProvider, interfaceRepository) { }

    /// <summary>
    /// Returns null when the block id is not found or is not an AnalogInputDesignTimeBlock.
    /// </summary>
    internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner,
      INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator,
      WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
    {
      AnalogInputRuntimeBlock newRuntimeBlock = null;
      var designTimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId) as Model.AnalogInputDesignTimeBlock;
      if (designTimeBlock != null)
      {
        // An empty or null TargetId becomes Guid.Empty; any other value must parse as a Guid, or
        // the Guid constructor throws FormatException.
        Guid targetId = String.IsNullOrEmpty(designTimeBlock.TargetId) ? Guid.Empty : new Guid(designTimeBlock.TargetId);
        newRuntimeBlock = new AnalogInputRuntimeBlock(owner, notifyInitialized, ManufacturedType, _devicesManager,
          _interfaceProvider, _interfaceRepository, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetId);
      }

      return newRuntimeBlock;
    }
  }
  #endregion
}
