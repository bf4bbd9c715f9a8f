/*
 * Holds the runtime state of one lighting group: its switch state with the previous value, the
 * last and last-on arc percentages, the ramping, fading and dimming fields, and the devices and
 * reference groups it contains. Four values raise change callbacks through optional Action
 * handlers, each called with the group id and the new value and set or cleared one at a time. The
 * percentage setters ignore changes under 0.0001, so rounding noise raises no callback. The switch
 * state setter keeps the last On or Off state.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali.Groups.Internal
{
  internal sealed class DaliGroup
  {
    #region Private data types

    public enum GroupJob
    {
      Idle,
      StdArcLevelPresence,
      StdArcLevelRamping
    }

    public enum GroupState
    {
      Undefined,
      On,
      Off
    }
    #endregion

    public readonly Guid GroupId;
    #region Private data

    private GroupState _groupState;
    private GroupState _previousGroupState;
    private double _lastArcPercentLevel;
    private double _dimmingTargetLightLevelPercent;
    private double _dimmingGroupLightLevelPercent;
    private ushort _transmissionIntv;

    /// <summary>
    /// Each of these holds at most one handler, so setting one replaces any earlier handler instead
    /// of adding to it.
    /// </summary>
    private Action<Guid, double> _lastArcPercentLevelChanged;
    private Action<Guid, double> _dimmingTargetLightLevelChanged;
    private Action<Guid, double> _dimmingGroupLightLevelPercentChanged;
    private Action<Guid, ushort> _transmissionIntvChanged;

    private string _displayName;
    private byte _daliDeviceRampingTargetLightLevel;
    private GroupJob _currentGroupJob;

    #endregion

    internal ushort FadingTimeMs;
    internal ushort PresenceTimeoutMs;
    public DaliBallastDimmingCurveType DimmingCurve;
    public long LastCommandExecutionTimeMicroSeconds;
    public byte RampingCurrentArcLevel;
    public byte RampingTransmissionIntv;
    public long DelayedStart;
    public long RampingEndTimeMicroSeconds;
    public double RampingStepSizeInPercent;
    public uint DaylightHarvestingId;
    public bool LightWasHOT;
    public bool LightWasHOB;
    public Guid MasterDaliControlId;
    internal bool MarkForDeletion;
    internal double LastOnArcPercentLevel;
    internal bool MergeStateHOT;
    internal double JobFadingVplexFilteredFadeStepTimeInSec;
    internal double FadingStepSizeTransInPercent;
    internal double FadingStartLevelPercent;
    internal double FadingTargetLevelPercent;
    internal double FadingDurationInSec;

    internal readonly List<int> DeviceAddresses = new List<int>();
    public HashSet<Guid> Devices = new HashSet<Guid>();
    public Dictionary<Guid, DaliGroup> ReferenceGroups = new Dictionary<Guid, DaliGroup>();

    #region Constructor

    /// <summary>
    /// This constructor sets a logarithmic dimming curve and starts the five fading fields at -1.0.
    /// It leaves GroupId empty, and the percentages, timeouts and LastOnArcPercentLevel at their
    /// type defaults.
    /// </summary>
    internal DaliGroup()
    {
      DimmingCurve = DaliBallastDimmingCurveType.Logarithmic;
      _groupState = GroupState.Undefined;
      CurrentGroupJob = GroupJob.Idle;
      JobFadingVplexFilteredFadeStepTimeInSec = -1.0;
      FadingStepSizeTransInPercent = -1.0;
      FadingStartLevelPercent = -1.0;
      FadingTargetLevelPercent = -1.0;
      FadingDurationInSec = -1.0;
    }

    /// <summary>
    /// Starts LastOnArcPercentLevel at 100, so an on command for a non-luminance line with no
    /// earlier level uses 100 percent. It also sets FadingTimeMs to 2000 and PresenceTimeoutMs to
    /// 20000. The switch state stays Undefined and the previous state starts as Off, while
    /// DimmingCurve and the fading fields keep their type defaults.
    /// </summary>
    public DaliGroup(Guid id, string displayName = "")
    {
      _lastArcPercentLevel = 0.0;
      _dimmingTargetLightLevelPercent = 0.0;
      _dimmingGroupLightLevelPercent = 0.0;
      LastOnArcPercentLevel = 100.0;
      FadingTimeMs = 2000;
      PresenceTimeoutMs = 20000;
      MergeStateHOT = false;
      _lastArcPercentLevelChanged = null;
      _dimmingTargetLightLevelChanged = null;
      _dimmingGroupLightLevelPercentChanged = null;

      GroupId = id;
      DisplayName = displayName;
      LastCommandExecutionTimeMicroSeconds = 0L;
      _previousGroupState = GroupState.Off;
    }
    #endregion

    #region Public properties

    public string DisplayName
    {
      get => _displayName;
      set => _displayName = value;
    }

    public GroupState PreviousSwitchState
    {
      get => _previousGroupState;
      set
      {
        // Undefined is never stored, so this always holds the last On or Off state.
        if (value == GroupState.Undefined)
        {
          return;
        }
        _previousGroupState = value;
      }
    }

    /// <summary>
    /// A change smaller than 0.0001 is ignored and raises no callback. Each positive value is also
    /// copied to LastOnArcPercentLevel, so setting 0 for off keeps the level an on command
    /// restores. For example, setting 60 and then 0 leaves LastOnArcPercentLevel at 60.
    /// </summary>
    public double LastArcPercentLevel
    {
      get => _lastArcPercentLevel;
      set
      {
        if (Math.Abs(_lastArcPercentLevel - value) < 0.0001)
        {
          return;
        }
        _lastArcPercentLevel = value;
        if (_lastArcPercentLevel > 0.0)
        {
          LastOnArcPercentLevel = _lastArcPercentLevel;
        }
        OnLastArcPercentLevelChanged(_lastArcPercentLevel);
      }
    }

    /// <summary>
    /// Compares exactly, so every different value raises the callback.
    /// </summary>
    public ushort TransmissionIntv
    {
      get => _transmissionIntv;
      set
      {
        if (_transmissionIntv == value)
        {
          return;
        }
        _transmissionIntv = value;
        OnTransmissionIntvChanged(_transmissionIntv);
      }
    }

    public byte RampingTargetLightLevel
    {
      get => _daliDeviceRampingTargetLightLevel;
      set => _daliDeviceRampingTargetLightLevel = value;
    }

    /// <summary>
    /// Uses the same 0.0001 tolerance as LastArcPercentLevel but makes no last-on copy.
    /// </summary>
    public double DimmingTargetLightLevelPercent
    {
      get => _dimmingTargetLightLevelPercent;
      set
      {
        if (Math.Abs(_dimmingTargetLightLevelPercent - value) < 0.0001)
        {
          return;
        }
        _dimmingTargetLightLevelPercent = value;
        OnDimmingTargetLightLevelChanged(_dimmingTargetLightLevelPercent);
      }
    }

    public double DimmingGroupLightLevelPercent
    {
      get => _dimmingGroupLightLevelPercent;
      set
      {
        if (Math.Abs(_dimmingGroupLightLevelPercent - value) < 0.0001)
        {
          return;
        }
        _dimmingGroupLightLevelPercent = value;
        OnDimmingGroupLightLevelPercentChanged(_dimmingGroupLightLevelPercent);
      }
    }

    internal GroupJob CurrentGroupJob
    {
      get => _currentGroupJob;
      set => _currentGroupJob = value;
    }

    /// <summary>
    /// Setting the same state does nothing. Otherwise the old state first moves to
    /// PreviousSwitchState, which drops it if it was Undefined. For example, Undefined to On leaves
    /// the previous state at its last value, while On to Off stores On.
    /// </summary>
    internal GroupState SwitchState
    {
      get => _groupState;
      set
      {
        if (_groupState == value)
        {
          return;
        }
        PreviousSwitchState = _groupState;
        _groupState = value;
      }
    }

    #endregion

    #region Outside observable triggers

    /// <summary>
    /// Replaces any handler already set; passing null has the same effect as the matching Clear
    /// method.
    /// </summary>
    public void SetLastArcPercentLevelChangedHandler(Action<Guid, double> handler)
    {
      _lastArcPercentLevelChanged = handler;
    }

    public void ClearLastArcPercentLevelChangedHandler()
    {
      _lastArcPercentLevelChanged = null;
    }

    public void SetDimmingTargetLightLevelChangedHandler(Action<Guid, double> handler)
    {
      _dimmingTargetLightLevelChanged = handler;
    }

    public void ClearDimmingTargetLightLevelChangedHandler()
    {
      _dimmingTargetLightLevelChanged = null;
    }

    public void SetDimmingGroupLightLevelPercentChangedHandler(Action<Guid, double> handler)
    {
      _dimmingGroupLightLevelPercentChanged = handler;
    }

    public void ClearDimmingGroupLightLevelPercentChangedHandler()
    {
      _dimmingGroupLightLevelPercentChanged = null;
    }

    public void SetTransmissionIntvChangedHandler(Action<Guid, ushort> handler)
    {
      _transmissionIntvChanged = handler;
    }

    public void ClearTransmissionIntvChangedHandler()
    {
      _transmissionIntvChanged = null;
    }

    /// <summary>
    /// Raises nothing when no handler is set, and a handler runs synchronously on the thread that
    /// changed the property.
    /// </summary>
    protected void OnLastArcPercentLevelChanged(double value)
    {
      _lastArcPercentLevelChanged?.Invoke(GroupId, value);
    }

    protected void OnDimmingTargetLightLevelChanged(double value)
    {
      _dimmingTargetLightLevelChanged?.Invoke(GroupId, value);
    }

    protected void OnDimmingGroupLightLevelPercentChanged(double value)
    {
      _dimmingGroupLightLevelPercentChanged?.Invoke(GroupId, value);
    }

    protected void OnTransmissionIntvChanged(ushort value)
    {
      _transmissionIntvChanged?.Invoke(GroupId, value);
    }
    #endregion
  }
}
