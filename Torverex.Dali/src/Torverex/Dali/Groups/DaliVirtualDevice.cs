/*
 * Per-device view used by the group logic: identity and bus address data, the groups the device
 * belongs to, and a sub-group type derived from its ballast colour type. That sub-group type
 * decides whether the device is handled as luminance or as an emulated colour or temperature
 * channel. Group membership is resolved through the group manager, and two uint configuration
 * values allow detecting membership changes.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali.Groups
{
    internal class DaliVirtualDevice
    {
        /// <summary>
        /// Groups keyed by group id, holding the objects returned by the group manager.
        /// </summary>
        public readonly Dictionary<Guid, DaliVirtualGroup> MemberInGroups;

        public readonly DaliGroupManager GroupManager;
        public readonly Guid DeviceId;

        public bool AreValuesInitialized;

        DaliBallastColorType _ballastColorType;

        public DaliVirtualDevice(Guid deviceId, Guid lineId, DaliBallastColorType ballastColorType, DaliProtocolType protocolType, byte shortAddress, DaliGroupManager groupManager, string displayName = "")
        {
            DeviceId = deviceId;
            LineId = lineId;
            BallastColorType = ballastColorType;

            GroupManager = groupManager;

            ProtocolType = protocolType;
            ShortAddress = shortAddress;
            DisplayName = displayName;

            MemberInGroups = new Dictionary<Guid, DaliVirtualGroup>();
            CurrentMemberInGroupsConfig = 0;
            LastMemberInGroupsConfig = 0;

            AreValuesInitialized = false;
        }

        public Guid LineId { get; set; }

        public string DisplayName { get; set; }
        public DaliProtocolType ProtocolType { get; set; }
        public byte ShortAddress { get; set; }
        public uint CurrentMemberInGroupsConfig { get; set; }
        public uint LastMemberInGroupsConfig { get; set; }
        public DaliSubGroupType SubGroupType { get; private set; }

        public DaliBallastColorType BallastColorType
        {
            get => _ballastColorType;
            set
            {
                if (_ballastColorType == value) { return; }
                _ballastColorType = value;

                // SubGroupType is set only here, and only when the colour type actually changes.
                SubGroupType = DeviceColorTypeToSubGroupType(_ballastColorType);
            }
        }

        public bool IsSupportLuminance()
        {
            return SubGroupType == DaliSubGroupType.Luminance;
        }

        /// <summary>
        /// Gear, Standard, SameAsStandard, LedstateOverride and any unlisted type map to Luminance;
        /// warm, cold, red, green and blue map to their emulated channels.
        /// </summary>
        public static DaliSubGroupType DeviceColorTypeToSubGroupType(DaliBallastColorType deviceColorType)
        {
            switch (deviceColorType)
            {
                case DaliBallastColorType.Gear:
                case DaliBallastColorType.Standard:
                case DaliBallastColorType.SameAsStandard:
                case DaliBallastColorType.LedstateOverride:
                    return DaliSubGroupType.Luminance;

                case DaliBallastColorType.TemperatureWarm: return DaliSubGroupType.EmulateTemperatureWarm;
                case DaliBallastColorType.TemperatureCold: return DaliSubGroupType.EmulateTemperatureCold;
                case DaliBallastColorType.ColorRed: return DaliSubGroupType.EmulateColorRed;
                case DaliBallastColorType.ColorGreen: return DaliSubGroupType.EmulateColorGreen;
                case DaliBallastColorType.ColorBlue: return DaliSubGroupType.EmulateColorBlue;

                default: return DaliSubGroupType.Luminance;
            }
        }

        public DaliVirtualGroup GetMemberGroup(Guid groupId)
        {
            MemberInGroups.TryGetValue(groupId, out var group);
            return group;
        }

        /// <summary>
        /// Returns false only when the manager does not know the group; an existing membership
        /// returns true without changes, so repeated calls add nothing.
        /// </summary>
        public bool AddMemberGroup(Guid groupId)
        {
            var group = GroupManager.GetGroupById(groupId);
            if (group == null) { return false; }

            var virtualGroup = GetMemberGroup(groupId);
            if (virtualGroup != null) { return true; }

            MemberInGroups.Add(groupId, group);
            return true;
        }

        /// <summary>
        /// Returns false when the device was not a member.
        /// </summary>
        public bool RemoveMemberGroup(Guid groupId)
        {
            return MemberInGroups.Remove(groupId);
        }

        /// <summary>
        /// Reports a change until LastMemberInGroupsConfig is set equal to
        /// CurrentMemberInGroupsConfig.
        /// </summary>
        public bool HasMemberInGroupsChanged()
        {
            return !(CurrentMemberInGroupsConfig == LastMemberInGroupsConfig);
        }
    }
}
