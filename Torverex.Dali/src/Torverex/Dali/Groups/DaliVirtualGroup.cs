/*
 * Shared state of one group: target luminance, hue, saturation and colour temperature with change
 * callbacks, plus the fade and ramp job data written by the group commands. Each target setter
 * ignores changes within tolerance, stores the value and invokes the single registered callback
 * with the group id. The luminance setter also remembers the last positive value for switching
 * back on. The two constructors initialise different fields, so a group from the parameterless one
 * has an empty id and leaves the public constructor's fields at their defaults.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali.Groups
{
    internal class DaliVirtualGroup
    {
        public enum FadeDirection
        {
            None,
            FadeDown,
            FadeUp
        }

        public enum GroupJob
        {
            None,
            Fading,
            Ramping
        }

        public readonly Guid GroupId;

        /// <summary>
        /// Double targets count as changed only when they differ by at least 0.0001; for example,
        /// 50.00005 after 50 is ignored and fires no callback.
        /// </summary>
        private const double CompareTolerance = 0.0001;

        FadeDirection _currentFadeDirection;
        FadeDirection _lastFadeDirection;

        double _targetLuminance;
        double _targetHue;
        double _targetSaturation;
        ushort _targetTemperatureKelvin;

        internal ushort TargetTemperatureMinKelvin;
        internal ushort TargetTemperatureMaxKelvin;

        public DaliBallastDimmingCurveType DimmingCurveType;

        /// <summary>
        /// Microsecond counter time at which the group job is next due; the commands set it to the
        /// current counter to run immediately.
        /// </summary>
        public long NextGroupJobInMicros;

        public byte StartLightLevel;
        public byte CurrentRampValue;
        public long RampStartTimeInMicros;
        /// <summary>
        /// Absolute end of a ramp, computed as the start time plus the duration from the ramp
        /// command.
        /// </summary>
        public long RampTargetTimeInMicros;

        /// <summary>
        /// Signed: positive for ramping up, negative otherwise.
        /// </summary>
        public double RampGradient;
        /// <summary>
        /// A ramp runs only when this is nonzero and equals the ramp command's id; the fade toggle
        /// commands set it to 1.
        /// </summary>
        public uint DaylightHarvestingId;
        public bool HasDt8ColorTemperatureDevices;
        public bool HasDt8ColorRgbDevices;

        public Guid ReferenceBallastId;
        internal bool IsReferenceBallastIdError;
        /// <summary>
        /// Last positive target luminance, 100 from the public constructor until a target is set,
        /// used when toggling on.
        /// </summary>
        internal double LastActiveTargetLuminance;

        internal bool AllGroupDevicesInitialized;
        internal readonly List<int> ToggleScenes = new List<int>();

        internal double CurrentSubGroupChannelWarmWhite;
        internal double CurrentSubGroupChannelColdWhite;
        internal double CurrentSubGroupChannelRed;
        internal double CurrentSubGroupChannelGreen;
        internal double CurrentSubGroupChannelBlue;

        public HashSet<Guid> MemberDevicesSet = new HashSet<Guid>();
        public Dictionary<Guid, DaliVirtualGroup> DeviceIntersectsGroupsSet = new Dictionary<Guid, DaliVirtualGroup>();

        Action<Guid, double> _actionTargetLuminanceChanged;
        Action<Guid, double> _actionTargetHueChanged;
        Action<Guid, double> _actionTargetSaturationChanged;
        Action<Guid, ushort> _actionTargetTemperatureKelvinChanged;

        internal DaliVirtualGroup()
        {
            DimmingCurveType = DaliBallastDimmingCurveType.Logarithmic;
            _currentFadeDirection = FadeDirection.None;

            CurrentGroupJob = GroupJob.None;

            // Channel levels start at -1 here; the public constructor leaves them at 0.
            CurrentSubGroupChannelWarmWhite = -1;
            CurrentSubGroupChannelColdWhite = -1;
            CurrentSubGroupChannelRed = -1;
            CurrentSubGroupChannelGreen = -1;
            CurrentSubGroupChannelBlue = -1;
        }

        public DaliVirtualGroup(Guid groupId, string displayName = "")
        {
            GroupId = groupId;
            DisplayName = displayName;

            _targetLuminance = 0;
            _targetHue = 0;
            _targetSaturation = 0;
            LastActiveTargetLuminance = 100; // always dim to this value if there was no other value known

            NextGroupJobInMicros = 0;

            // Starting at FadeUp means the first alternating fade start goes down.
            _lastFadeDirection = FadeDirection.FadeUp;

            TargetTemperatureMinKelvin = 2000;
            TargetTemperatureMaxKelvin = 20000;
            AllGroupDevicesInitialized = false;

            // callback actions from outside
            _actionTargetLuminanceChanged = null;
            _actionTargetHueChanged = null;
            _actionTargetSaturationChanged = null;
        }

        public string DisplayName { get; set; }

        public FadeDirection LastFadeDirection
        {
            get => _lastFadeDirection;
            set
            {
                // None is never stored, so the last real direction survives a stop.
                if (value == FadeDirection.None) { return; }
                _lastFadeDirection = value;
            }
        }

        public double TargetLuminance
        {
            get => _targetLuminance;
            set
            {
                // Example: from 40, setting 0 fires the callback with 0 but keeps
                // LastActiveTargetLuminance at 40.
                if (Math.Abs(_targetLuminance - value) < CompareTolerance) { return; }
                _targetLuminance = value;
                if (_targetLuminance > 0)
                {
                    LastActiveTargetLuminance = _targetLuminance;
                }
                OnTargetLuminanceChanged(_targetLuminance);
            }
        }

        public ushort TargetTemperatureKelvin
        {
            get => _targetTemperatureKelvin;
            set
            {
                // Temperature is compared exactly, as it is an integer.
                if (_targetTemperatureKelvin == value) { return; }

                _targetTemperatureKelvin = value;
                OnTargetTemperatureKelvinChanged(_targetTemperatureKelvin);
            }
        }

        public byte RampingTargetLightLevel { get; set; }

        public double TargetHue
        {
            get => _targetHue;
            set
            {
                if (Math.Abs(_targetHue - value) < CompareTolerance) { return; }
                _targetHue = value;
                OnTargetHueChanged(_targetHue);
            }
        }

        public double TargetSaturation
        {
            get => _targetSaturation;
            set
            {
                if (Math.Abs(_targetSaturation - value) < CompareTolerance) { return; }
                _targetSaturation = value;
                OnTargetSaturationChanged(_targetSaturation);
            }
        }

        internal GroupJob CurrentGroupJob { get; set; }

        internal FadeDirection CurrentFadeDirection
        {
            get => _currentFadeDirection;
            set
            {
                if (_currentFadeDirection == value) { return; }
                // Order matters: the old value is saved before it is replaced, so going from
                // FadeUp to None records FadeUp.
                LastFadeDirection = _currentFadeDirection; // backup the last value if it was not None
                _currentFadeDirection = value;
            }
        }

        /// <summary>
        /// One action per property: registering replaces any earlier action, and unregistering sets
        /// it to null.
        /// </summary>
        public void RegisterOnVirtualGroupTargetLuminanceChangedAction(Action<Guid, double> action)
        {
            _actionTargetLuminanceChanged = action;
        }

        public void UnregisterOnVirtualGroupTargetLuminanceChangedAction()
        {
            _actionTargetLuminanceChanged = null;
        }

        public void RegisterOnVirtualGroupTargetHueChangedAction(Action<Guid, double> action)
        {
            _actionTargetHueChanged = action;
        }

        public void UnregisterOnVirtualGroupTargetHueChangedAction()
        {
            _actionTargetHueChanged = null;
        }

        public void RegisterOnVirtualGroupTargetSaturationChangedAction(Action<Guid, double> action)
        {
            _actionTargetSaturationChanged = action;
        }

        public void UnregisterOnVirtualGroupTargetSaturationChangedAction()
        {
            _actionTargetSaturationChanged = null;
        }

        public void RegisterOnVirtualGroupTargetTemperatureKelvinChangedAction(Action<Guid, ushort> action)
        {
            _actionTargetTemperatureKelvinChanged = action;
        }

        public void UnregisterOnVirtualGroupTargetColorTemperatureChangedAction()
        {
            _actionTargetTemperatureKelvinChanged = null;
        }

        protected virtual void OnTargetLuminanceChanged(double lightLevel)
        {
            // Invoked synchronously from the setter with the group id and new value; nothing
            // happens when no action is registered.
            _actionTargetLuminanceChanged?.Invoke(GroupId, lightLevel);
        }

        protected virtual void OnTargetHueChanged(double hueLevel)
        {
            _actionTargetHueChanged?.Invoke(GroupId, hueLevel);
        }

        protected virtual void OnTargetSaturationChanged(double saturationLevel)
        {
            _actionTargetSaturationChanged?.Invoke(GroupId, saturationLevel);
        }

        protected virtual void OnTargetTemperatureKelvinChanged(ushort colorTemperature)
        {
            _actionTargetTemperatureKelvinChanged?.Invoke(GroupId, colorTemperature);
        }
    }
}
