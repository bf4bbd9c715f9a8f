using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// One queued change of the line's device configuration or of a real device, carried out by the
    /// engine thread.
    /// </summary>
    internal sealed class DeviceConfigOperation
    {
        #region Enums

        public enum ActionType
        {
            AssignDeviceConfig,
            RemoveDeviceConfig,
            ClearDeviceConfigs,
            UpdateDeviceConfigProperties,
            DeleteRealDeviceShortAddress,
            ModifyRealDeviceShortAddress,
            RescanRealDevice,
            RemoveRealDevice,
            ResetRealDevice
        }

        #endregion

        #region Constructors

        public DeviceConfigOperation(ActionType action, DaliProtocolType protocolType, byte shortAddress, byte instanceNo, Guid deviceId,
            DaliDeviceType deviceType, Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> inputInstances, List<DaliKeyValuePair> configurationParameters)
        {
            Action = action;
            ProtocolType = protocolType;
            ShortAddress = shortAddress;
            InstanceNo = instanceNo;
            DeviceId = deviceId;
            DeviceType = deviceType;
            InputInstances = inputInstances;
            ConfigurationParameters = configurationParameters ?? new List<DaliKeyValuePair>();
        }

        #endregion

        #region Properties

        public ActionType Action { get; }

        public DaliProtocolType ProtocolType { get; }

        public byte ShortAddress { get; }

        public byte InstanceNo { get; }

        public Guid DeviceId { get; }

        public DaliDeviceType DeviceType { get; }

        public Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> InputInstances { get; }

        public List<DaliKeyValuePair> ConfigurationParameters { get; }

        #endregion
    }
}
