/*
 * Holds one configuration change for a DALI device as a set of read-only fields that the
 * constructor fills once, pairing a job kind with the device's protocol, short address, instance
 * number, id, type, input instances and configuration parameters.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    class DaliDeviceConfigUpdateJob
    {
        /// <summary>
        /// Each member has an explicit number, so reordering the members does not change the
        /// integer value of any job kind.
        /// </summary>
        public enum ConfigJobType
        {
            AssignDeviceConfig = 0,
            RemoveDeviceConfig = 1,
            ClearDeviceConfigs = 2,
            UpdateMemberInGroups = 3,
            DeleteRealDevice = 4,
            ModifyRealDeviceShortAddress = 5,    
            RescanRealDevice = 6,
            ResetRealDevice = 7,
            RemoveRealDevice = 8,
        }
        
        public readonly ConfigJobType JobType;
        public readonly DaliProtocolType ProtocolType;
        public readonly Byte ShortAddress;
        public readonly Byte InstanceNo;
        public readonly Guid DeviceId;
        public readonly DaliDeviceType DeviceType;
        /// <summary>
        /// readonly fixes only the reference: the caller's list is stored as is, so later changes
        /// to it by the caller show here.
        /// </summary>
        public readonly List<DaliKeyValuePair> ConfigParams;
        /// <summary>
        /// As with ConfigParams, the dictionary passed in is kept by reference, so its entries can
        /// still change.
        /// </summary>
        public readonly Dictionary<Byte, Tuple<DaliInputInstanceType, Guid>> InputInstances;
        /// <summary>
        /// Each argument is stored unchanged, with no null or range checks, so a job kind that
        /// ignores a field still needs some value for it.
        /// </summary>
        public DaliDeviceConfigUpdateJob(ConfigJobType jobType, DaliProtocolType protocolType, Byte shortAddress, Byte instanceNo, Guid deviceId, DaliDeviceType deviceType, Dictionary<Byte, Tuple<DaliInputInstanceType, Guid>> inputInstances, List<DaliKeyValuePair> configParams)
        {
            JobType = jobType;
            DeviceType = deviceType;
            ProtocolType = protocolType;
            ShortAddress = shortAddress;
            InstanceNo = instanceNo;
            DeviceId = deviceId;
            ConfigParams = configParams;
            InputInstances = inputInstances;
        }
    }
}
