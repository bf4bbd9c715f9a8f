using System;
using System.Collections.Generic;
using System.Timers;
using Timer = System.Timers.Timer;
using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Dali;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
  /// <summary>
  /// Represents the <see cref="RuntimeBlock"/> of a DALI Presence block.
  /// </summary>
  internal sealed class DaliPresenceRuntimeBlock : DaliInputRuntimeBlock
  {
    #region Fields

    private readonly RuntimeEventOutPort _motionStartPort;
    private readonly RuntimeEventOutPort _motionEndPort;
    private readonly Timer _motionEndTimer;
    private bool _retrigger;
    private double _retriggerInterval;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of <see cref="DaliPresenceRuntimeBlock"/>.
    /// </summary>
    /// <param name="owner">The runtime workflow model which owns the new runtime block.</param>
    /// <param name="notifyInitialized">The <see cref="INotifyInitialized"/> to use.</param>
    /// <param name="devicesManager">The device manager to use.</param>
    /// <param name="externalDaliManager">The DALI manager to use.</param>
    /// <param name="blockId">The block identifier the new runtime block.</param>
    /// <param name="designTimeBlockIdentifier">The design time block identificator.</param>
    /// <param name="scheduleMode">The schedule mode of the new runtime block.</param>
    /// <param name="scheduleInstance">The schedule instance of the new runtime block.</param>
    /// <param name="targetId">The identifier of the target (input or group).</param>
    public DaliPresenceRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IDevicesManager devicesManager, ExternalDaliManager externalDaliManager, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId)
      : base(owner, notifyInitialized, DaliPresenceBlock.Type, devicesManager, externalDaliManager, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
    {
      // The properties are read once here to seed the fields; later edits reach the block through
      // OnPropertyChanged, not by reading the property again.
      var retrigger = (BoolRuntimeBlockProperty)GetProperty(DaliPresenceBlock.Retrigger);
      _retrigger = retrigger.Value;

      var retriggerInterval = (DoubleRuntimeBlockProperty)GetProperty(DaliPresenceBlock.RetriggerInterval);
      // The property holds seconds while System.Timers.Timer takes milliseconds; 2.5 becomes
      // 2500.0. A value of zero or less makes the Timer constructor throw, so the interval must
      // stay positive.
      _retriggerInterval = retriggerInterval.Value * 1000.0;

      _motionStartPort = (RuntimeEventOutPort)GetPort(DaliPresenceBlock.MotionStart);
      _motionEndPort = (RuntimeEventOutPort)GetPort(DaliPresenceBlock.MotionEnd);

      // AutoReset is false so each Start arms one end-of-motion event; without it the end event
      // would fire again every interval with no new motion.
      _motionEndTimer = new Timer(_retriggerInterval);
      _motionEndTimer.AutoReset = false;
      _motionEndTimer.Elapsed += HandleMotionEndTimerElapsed;
    }

    #endregion

    #region Overrides
    
    /// <summary>
    /// Gets a value indicating whether the given type is a valid system device type for the current block.
    /// </summary>
    /// <param name="type">The type to evaluate.</param>
    /// <returns>
    /// <c>True</c> if the given type is a valid system device type for the current block, otherwise <c>false</c>.
    /// </returns>
    public override bool IsSystemDeviceType(ISystemDeviceType type)
    {
      return ReferenceEquals(type, DaliOsmInputTypes.DaliPir) || ReferenceEquals(type, DaliStdInputTypes.DaliStdInputOccupancySensor);
    }

    /// <summary>
    /// Fired when the current block is permanently destroyed.
    /// </summary>
    protected override void OnDestroy()
    {
      base.OnDestroy();

      // The handler is removed after the base teardown so a timer still pending cannot fire the
      // end event on a destroyed block. The timer is stopped nowhere in this method.
      _motionEndTimer.Elapsed -= HandleMotionEndTimerElapsed;
    }

    /// <summary>
    /// Runs the internal logic of the current block.
    /// </summary>
    /// <param name="initiator">The initiator of the run task.</param>
    /// <param name="initiatorDescriptor">The initiator descriptor responsible for getting the initiator.</param>
    /// <param name="remoteInitiator">The remote initiator.</param>
    /// <param name="waitingForBlocks">The list of blocks this block is waiting for to complete.</param>
    /// <param name="blockRequestedReschedule">
    /// When this method returns, contains a value which denotes whether this block has requested a reschedule while
    /// running. This parameter is passed uninitialized.
    /// </param>
    /// <returns>
    /// <c>True</c> if the block was run successfully, <c>false</c> if it needs to run again. If <see cref="WaitingForBlocks"/> is not
    /// null, waits for the blocks to complete before continuing, otherwise continues immediately.
    /// </returns>
    protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
    {
      // The block does nothing when run; all of its output comes from sensor events and the timer.
      waitingForBlocks = null;

      return true;
    }
    #endregion

    /// <summary>
    /// Handles the event which is triggered when a device input has changed for a DALI Osm.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected override void HandleOsmDeviceInputChanged(DaliOsmInputSignalEventArgs e)
    {
      // Only the occupancy-detected state starts a detection; the other states are ignored, and
      // motion ends only through the timer.
      if (e.Value == (byte)DaliOsmInputSignalEventArgs.MotionValueType.Motion)
      {
        ExecuteMotionDetection();
      }
    }

    /// <summary>
    /// Handles the event which is triggered when a device input has changed for a DALI Std.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    protected override void HandleStdDeviceInputChanged(DaliStdInputSignalEventArgs e)
    {
      if (e.InstanceType == (byte)DaliInputInstanceType.OccupancySensor)
      {
        bool signalOccupancy, signalHasLatch, signalIsLatched, signalPartiallyQualified, signalFullyQualified, signalIsQualified, functionalTest;
        // Only the occupancy flag is used; the latch, qualification and functional-test values are
        // read out and then dropped.
        DaliGeneric.GetInputOccupancyEventValues(e.EventValue, out signalOccupancy, out signalHasLatch, out signalIsLatched, out signalPartiallyQualified, out signalFullyQualified, out signalIsQualified, out functionalTest);

        if (signalOccupancy)
        {
          ExecuteMotionDetection();
        }
      }
    }

    /// <summary>
    /// Fired when the value of a static property of the current block has changed.
    /// </summary>
    /// <param name="property">The changed property.</param>
    protected override void OnPropertyChanged(RuntimeBlockProperty property)
    {
      base.OnPropertyChanged(property);

      if (ReferenceEquals(property.Descriptor, DaliPresenceBlock.Retrigger))
      {
        var retriggerProperty = (BoolRuntimeBlockProperty)property;
        // The flag is written under ExecuteAtomicaly because ExecuteMotionDetection reads it under
        // the same guard from the sensor event path.
        ExecuteAtomicaly(delegate
        {
          _retrigger = retriggerProperty.Value;
        });
      }
      else if (ReferenceEquals(property.Descriptor, DaliPresenceBlock.RetriggerInterval))
      {
        var retriggerIntervalProperty = (DoubleRuntimeBlockProperty)property;
        ExecuteAtomicaly(delegate
        {
          // Changing Interval on a running System.Timers.Timer restarts its count, so a pending
          // end event is put off by the full new interval.
          _retriggerInterval = retriggerIntervalProperty.Value * 1000.0;
          _motionEndTimer.Interval = _retriggerInterval;
        });
      }
    }

    /// <summary>
    /// A <see cref="RuntimeBlock"/> may implement this logic to react on a timer event that occurred.
    /// </summary>
    /// <param name="eventTimeInMicros"> The event time of the timer event relative to the engine start in microseconds.</param>
    protected override void OnTimerElapsed(long eventTimeInMicros)
    {
    }

    /// <summary>
    /// With retrigger off, every detection fires motion start and nothing fires motion end or the
    /// presence output. With retrigger on, start fires only on the first detection and each further
    /// one pushes back the single end event.
    /// </summary>
    private void ExecuteMotionDetection()
    {
      bool retrigger = false;
      ExecuteAtomicaly(delegate
      {
        retrigger = _retrigger;
      });

      if (!retrigger)
      {
        _motionStartPort.FireEvent();
      }
      else
      {
        // Enabled is read outside the atomic section, so two detections arriving together can both
        // see a stopped timer and fire motion start twice.
        if (!_motionEndTimer.Enabled)
        {
          // Motion detection is not triggered yet
          _motionStartPort.FireEvent();
          _motionEndTimer.Start();
          // Fire data port if not null
          RuntimeDataPort<bool> isPresencePort = GetPort(DaliPresenceBlock.IsPresence);
          isPresencePort?.SetValueFromOwner(this, true);
        }
        else
        {
          // Retrigger motion detection
          _motionEndTimer.Stop();
          // Stop then Start makes the full interval count again from this detection; for a 30 s
          // interval, motion at 0 s and 20 s ends at 50 s.
          _motionEndTimer.Start();
        }
      }
    }

    /// <summary>
    /// This runs on a thread-pool thread of System.Timers.Timer, not on the thread that handles
    /// sensor input.
    /// </summary>
    private void HandleMotionEndTimerElapsed(object sender, ElapsedEventArgs e)
    {
      _motionEndPort.FireEvent();

      // Fire data port if not null
      RuntimeDataPort<bool> isPresencePort = GetPort(DaliPresenceBlock.IsPresence);
      // The presence port is optional, so it is looked up and null-checked on each use instead of
      // being cached in the constructor.
      isPresencePort?.SetValueFromOwner(this, false);
    }
  }
}
