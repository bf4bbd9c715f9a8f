/*
 * Collects the six standard DALI input device types as static fields and offers predicates that
 * test a device or device type against them. Reading each type class's DeviceType field forces
 * that class's static constructor to run, so first use of this class builds every one of those
 * types. Every comparison is by reference, because == on the interface type ISystemDeviceType
 * cannot be overloaded and compares object identity.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using System;

namespace Torverex.Devices.Interfaces.Dali
{
    public static class DaliStdInputTypes
    {
        #region Instance Attributes

        public static readonly ISystemDeviceType DaliStdInputDevice = DaliStdInputDeviceType.DeviceType;
        public static readonly ISystemDeviceType DaliStdInputGeneric = DaliStdInputGenericType.DeviceType;
        public static readonly ISystemDeviceType DaliStdInputPushButton = DaliStdInputPushButtonType.DeviceType;
        public static readonly ISystemDeviceType DaliStdInputAbsolute = DaliStdInputAbsoluteType.DeviceType;
        public static readonly ISystemDeviceType DaliStdInputOccupancySensor = DaliStdInputOccupancySensorType.DeviceType;
        public static readonly ISystemDeviceType DaliStdInputLightSensor = DaliStdInputLightSensorType.DeviceType;

        #endregion Instance Attributes

        #region Predicates

        /// <summary>
        /// Matches only the DaliStdInputDevice entry, unlike IsDaliStdInputDeviceType below, which
        /// accepts any of the six.
        /// </summary>
        public static bool IsDaliStdInputDeviceDeviceType(ISystemDeviceType deviceType)
        {
            return deviceType != null && deviceType == DaliStdInputDevice;
        }

        public static bool IsDaliStdInputGenericDeviceType(ISystemDeviceType deviceType)
        {
            return deviceType != null && deviceType == DaliStdInputGeneric;
        }

        public static bool IsDaliStdInputLightSensorDeviceType(ISystemDeviceType deviceType)
        {
            return deviceType != null && deviceType == DaliStdInputLightSensor;
        }

        public static bool IsDaliStdInputOccupancySensorDeviceType(ISystemDeviceType deviceType)
        {
            return deviceType != null && deviceType == DaliStdInputOccupancySensor;
        }

        public static bool IsDaliStdInputPushButtonDeviceType(ISystemDeviceType deviceType)
        {
            return deviceType != null && deviceType == DaliStdInputPushButton;
        }

        public static bool IsDaliStdInputAbsoluteDeviceType(ISystemDeviceType deviceType)
        {
            return deviceType != null && deviceType == DaliStdInputAbsolute;
        }

        /// <summary>
        /// Delegates to the broad IsDaliStdInputDeviceType, so a device of any of the six standard
        /// input types passes; a null device returns false without reading its Type.
        /// </summary>
        public static bool IsDaliStdInputDevice(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device)
        {
            return device != null && IsDaliStdInputDeviceType(device.Type);
        }

        /// <summary>
        /// A null type returns false; otherwise the type must be the very instance held in one of
        /// the six fields above, e.g. DaliStdInputPushButton.
        /// </summary>
        public static bool IsDaliStdInputDeviceType(ISystemDeviceType deviceType)
        {
            return deviceType != null && (
                deviceType == DaliStdInputDevice ||
                deviceType == DaliStdInputGeneric ||
                deviceType == DaliStdInputPushButton ||
                deviceType == DaliStdInputAbsolute ||
                deviceType == DaliStdInputOccupancySensor ||
                deviceType == DaliStdInputLightSensor
                );
        }

        #endregion Predicates
    }
}
