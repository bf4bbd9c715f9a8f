/*
 * Callback contract for device changes. A property value change arrives as event args, while state
 * and collision changes are passed as protocol type, short address, device id and device type.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

using System;

namespace Torverex.Dali.Engine
{
    internal interface IDaliPropertyObserver
    {
        void OnPropertyValueChanged(DaliDevicePropertyEventArgs e);
        /// <summary>
        /// Also carries the collision flag and whether the device has a configuration, so one call
        /// can report the full device condition.
        /// </summary>
        void OnDeviceStateChanged(DaliProtocolType protocolType, byte shortAddress, DaliDeviceState deviceState, bool isCollisionDetected, bool hasConfig, Guid deviceId, DaliDeviceType deviceType);
        void OnDeviceCollisionDetectedChanged(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType deviceType, bool isCollisionDetected);
    }
}
