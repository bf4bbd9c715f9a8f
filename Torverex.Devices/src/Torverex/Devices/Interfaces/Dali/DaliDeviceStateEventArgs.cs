/*
 * Describes a change in a DALI device's state for event handlers. The abstract base holds the
 * category (connection, warning or error), the device Guid and its DALI address. Each sealed
 * subclass fixes the category in its constructor and adds its own sub-state enum, returned as a
 * plain Enum through SubState. Equality is compared field by field through a virtual Equals
 * overload, which each subclass extends with a type check and a sub-state check.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using System.ComponentModel;

namespace Torverex.Devices.Interfaces.Dali
{
    public abstract class DaliDeviceStateEventArgs : EventArgs
    {
        public readonly DeviceStateType State;

        /// <summary>
        /// Any is the first member, so it is the enum's zero and default value.
        /// </summary>
        public enum DeviceStateType
        {
            Any,
            Connection,
            Warning,
            Error
        }

        protected DaliDeviceStateEventArgs(DeviceStateType state,  Guid deviceId, DaliDeviceAddress daliAddress)
        {
            State = state;
            DeviceId = deviceId;
            DaliAddress = daliAddress;
        }

        public readonly Guid DeviceId;
        public readonly DaliDeviceAddress DaliAddress;

        /// <summary>
        /// This is an overload, not an override of object.Equals, so only calls typed with this
        /// parameter use it. The null test is a reference check, and DaliAddress is compared with
        /// its own Equals.
        /// </summary>
        public virtual bool Equals(DaliDeviceStateEventArgs deviceState)
        {
            if (deviceState == null) return false;
            if (State != deviceState.State) return false;
            if (!DeviceId.Equals(deviceState.DeviceId)) return false;
            if (!DaliAddress.Equals(deviceState.DaliAddress)) return false;
            return true;
        }

        /// <summary>
        /// The subclass's enum is boxed so the base can compare sub-states without knowing their
        /// types; boxed enums are equal only when both type and value match.
        /// </summary>
        public abstract Enum SubState { get; }
    }

    public sealed class DaliDeviceInfoStateEventArgs : DaliDeviceStateEventArgs
    {
        public readonly DeviceStateConnectionType ConnectionState;

        public enum DeviceStateConnectionType
        {
            Any,
            [Description("Device Lost")]
            DeviceLost,
            [Description("Device Found")]
            DeviceFound,
            [Description("Power Cycle Seen")]
            PowerCycleSeen
        }

        public DaliDeviceInfoStateEventArgs(DeviceStateConnectionType connectionState, Guid deviceId, DaliDeviceAddress daliAddress)
            : base(DeviceStateType.Connection, deviceId, daliAddress)
        {
            ConnectionState = connectionState;
        }

		public override Enum SubState
		{
			get { return ConnectionState; }
		}

		/// <summary>
		/// The as-cast yields null for null or for another subclass, so a connection state never
		/// equals an error or warning state. The sub-state is checked before the shared fields.
		/// </summary>
		public override bool Equals(DaliDeviceStateEventArgs deviceState)
        {
            DaliDeviceInfoStateEventArgs deviceInfoState = deviceState as DaliDeviceInfoStateEventArgs;
            if (deviceInfoState == null)
                return false;
            if (!SubState.Equals(deviceInfoState.SubState)) return false;
            return base.Equals(deviceState);
        }
    }

    public sealed class DaliDeviceErrorStateEventArgs : DaliDeviceStateEventArgs
    {
        public readonly DeviceStateErrorType ErrorState;

        public enum DeviceStateErrorType
        {
            Any,
            [Description("Device Error")]
            DeviceError,
            [Description("Short Address Conflict")]
            ShortAddressConflict,
            [Description("Control Gear Failure")]
            ControlGearFailure,
            [Description("Lamp Failure")]
            LampFailure
        }

        public DaliDeviceErrorStateEventArgs(DeviceStateErrorType errorState, Guid deviceId, DaliDeviceAddress daliAddress)
            : base(DeviceStateType.Error, deviceId, daliAddress)
        {
            ErrorState = errorState;
        }

		public override Enum SubState
		{
			get { return ErrorState; }
		}

		/// <summary>
		/// Null or another subclass gives false; otherwise ErrorState, State, DeviceId and
		/// DaliAddress must all match.
		/// </summary>
		public override bool Equals(DaliDeviceStateEventArgs deviceState)
        {
            DaliDeviceErrorStateEventArgs deviceInfoState = deviceState as DaliDeviceErrorStateEventArgs;
            if (deviceInfoState == null)
                return false;
            if (!SubState.Equals(deviceInfoState.SubState)) return false;
            return base.Equals(deviceState);
        }
    }

    public sealed class DaliDeviceWarningStateEventArgs : DaliDeviceStateEventArgs
    {
        public readonly DeviceStateWarningType WarningState;

        public enum DeviceStateWarningType
        {
            Any,
            [Description("Address Missing")]
            AddressMissing
        }

        public DaliDeviceWarningStateEventArgs(DeviceStateWarningType state, Guid deviceId, DaliDeviceAddress daliAddress)
            : base(DeviceStateType.Warning, deviceId, daliAddress)
        {
            WarningState = state;
        }

		public override Enum SubState
		{
			get { return WarningState; }
		}

		/// <summary>
		/// Warning states match only other warning states with the same WarningState, category,
		/// device and address.
		/// </summary>
		public override bool Equals(DaliDeviceStateEventArgs deviceState)
        {
            DaliDeviceWarningStateEventArgs deviceInfoState = deviceState as DaliDeviceWarningStateEventArgs;
            if (deviceInfoState == null)
                return false;
            if (!SubState.Equals(deviceInfoState.SubState)) return false;
            return base.Equals(deviceState);
        }
    }
}
