/*
 * Holds one record of addressing data, made up of an internal event kind, protocol, short address,
 * device id, device type and key list, all set once by the constructor.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Line
{
    internal sealed class DaliStateProperties
    {
        public enum InternalEvents
        {
            SearchH,
            SearchM,
            SearchL,
            QUERY,
            RESPONSE,
            COLLISION,
            FRAME_ERROR,
            NextURD,
            Withdraw
        }

        /// <summary>
        /// The fields are readonly, but Keys refers to the caller's list, so changes made through
        /// either reference show in both.
        /// </summary>
        public readonly InternalEvents Id;
        public readonly DaliProtocolType Protocol;
        public readonly byte Address;
        public readonly Guid DeviceId;
        public readonly DaliDeviceType DeviceType;
        public readonly List<DaliKeyValuePair> Keys;

        public DaliStateProperties(InternalEvents id, DaliProtocolType protocol, byte address, Guid deviceId, DaliDeviceType deviceType, List<DaliKeyValuePair> keys)
        {
            Id = id;
            DeviceType = deviceType;
            Protocol = protocol;
            Address = address;
            DeviceId = deviceId;
            Keys = keys;
        }
    }
}
