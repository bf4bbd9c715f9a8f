namespace Torverex.Dali
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Torverex.Dali.Engine;
    using Torverex.Dali.Engine.Commands.StdBallast;
    using Torverex.Devices.Contracts.Internal.Dali.Engine;
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

    /// <summary>
    /// The ballasts and groups that the system configures across all lines. It works out which DALI
    /// groups (at most <see cref="MaxGroupsPerLine"/> a line) each ballast must be a member of, and
    /// sends a group command to every line where the group has members: to the DALI group when the
    /// group got one on that line, otherwise to each member ballast.
    /// </summary>
    internal sealed class VirtualCteBallastDevices : IDisposable
    {
        #region Fields

        private const int DaliGroupCount = 16;

        private readonly DaliManager _manager;
        private readonly Dictionary<Guid, VirtualCteBallastGroup> _groups = new Dictionary<Guid, VirtualCteBallastGroup>();
        private readonly List<Guid> _groupOrder = new List<Guid>();
        private readonly object _syncRoot = new object();
        private int _maxGroupsPerLine = DaliGroupCount;

        #endregion

        #region Constructors

        public VirtualCteBallastDevices(DaliManager manager)
        {
            _manager = manager ?? throw new ArgumentNullException(nameof(manager));
        }

        #endregion

        #region Properties

        /// <summary>
        /// The configured ballasts by device id.
        /// </summary>
        public Dictionary<Guid, VirtualCteBallast> ConfigDevices { get; } = new Dictionary<Guid, VirtualCteBallast>();

        /// <summary>
        /// How many DALI groups a line may use for the virtual groups (1..16).
        /// </summary>
        public int MaxGroupsPerLine
        {
            get => _maxGroupsPerLine;
            set
            {
                int count = Math.Min(Math.Max(value, 0), DaliGroupCount);
                if (_maxGroupsPerLine == count) return;

                _maxGroupsPerLine = count;
                IsModified = true;
            }
        }

        /// <summary>
        /// True when ballasts or groups changed since the last solve.
        /// </summary>
        public bool IsModified { get; private set; }

        #endregion

        #region Ballasts

        public VirtualCteBallast GetVirtualCteBallast(Guid deviceId)
        {
            lock (_syncRoot)
            {
                return ConfigDevices.TryGetValue(deviceId, out var ballast) ? ballast : null;
            }
        }

        public void AddVirtualCteBallast(Guid deviceId, Guid lineId, DaliBallastColorType colorType, DaliProtocolType protocolType, byte shortAddress, string displayName)
        {
            lock (_syncRoot)
            {
                ConfigDevices[deviceId] = new VirtualCteBallast(deviceId, lineId, colorType, protocolType, shortAddress, displayName);
                IsModified = true;
            }
        }

        public void UpdateVirtualCteBallastShortAddress(Guid deviceId, Guid lineId, DaliProtocolType protocolType, byte shortAddress)
        {
            lock (_syncRoot)
            {
                if (!ConfigDevices.TryGetValue(deviceId, out var ballast)) return;

                ballast.LineId = lineId;
                ballast.ProtocolType = protocolType;
                ballast.ShortAddress = shortAddress;
                IsModified = true;
            }
        }

        public void UpdateVirtualCteBallastName(Guid deviceId, string displayName)
        {
            lock (_syncRoot)
            {
                if (ConfigDevices.TryGetValue(deviceId, out var ballast)) ballast.DisplayName = displayName ?? string.Empty;
            }
        }

        public void UpdateVirtualCteBallastCtems(Guid deviceId, DaliBallastColorType colorType)
        {
            lock (_syncRoot)
            {
                if (!ConfigDevices.TryGetValue(deviceId, out var ballast)) return;

                ballast.ColorType = colorType;
                IsModified = true;
            }
        }

        public void RemoveVirtualCteBallast(Guid deviceId)
        {
            lock (_syncRoot)
            {
                if (ConfigDevices.Remove(deviceId)) IsModified = true;
            }
        }

        public void SetVirtualCteBallastValuesInitialized(Guid deviceId, bool valuesInitialized)
        {
            List<Guid> initializedGroups = new List<Guid>();
            lock (_syncRoot)
            {
                if (!ConfigDevices.TryGetValue(deviceId, out var ballast)) return;

                ballast.ValuesInitialized = valuesInitialized;
                if (!valuesInitialized) return;

                foreach (var groupId in ballast.GroupIds)
                {
                    if (_groups.TryGetValue(groupId, out var group) && !group.IsInitialized && AreMembersInitialized(groupId))
                    {
                        group.IsInitialized = true;
                        initializedGroups.Add(groupId);
                    }
                }
            }

            foreach (var groupId in initializedGroups)
            {
                _manager.FireOnVirtualCteBallastGroupIsInitialized(groupId);
            }
        }

        public bool CheckGroupRealBallastValuesAreInitialized(Guid groupId)
        {
            lock (_syncRoot)
            {
                return AreMembersInitialized(groupId);
            }
        }

        #endregion

        #region Groups

        public void AddVirtualCteBallastGroup(Guid groupId, string displayName)
        {
            lock (_syncRoot)
            {
                if (_groups.ContainsKey(groupId)) return;

                _groups.Add(groupId, new VirtualCteBallastGroup(groupId, displayName));
                _groupOrder.Add(groupId);
                IsModified = true;
            }
        }

        public void RemoveVirtualCteBallastGroup(Guid groupId)
        {
            lock (_syncRoot)
            {
                if (!_groups.Remove(groupId)) return;

                _groupOrder.Remove(groupId);
                foreach (var ballast in ConfigDevices.Values)
                {
                    ballast.GroupIds.Remove(groupId);
                }

                IsModified = true;
            }
        }

        public void UpdateVirtualCteBallastGroupName(Guid groupId, string displayName)
        {
            lock (_syncRoot)
            {
                if (_groups.TryGetValue(groupId, out var group)) group.DisplayName = displayName ?? string.Empty;
            }
        }

        public void AssignVirtualCteBallastGroupToVirtualCteBallast(Guid groupId, Guid deviceId)
        {
            lock (_syncRoot)
            {
                if (!_groups.ContainsKey(groupId) || !ConfigDevices.TryGetValue(deviceId, out var ballast)) return;

                if (ballast.GroupIds.Add(groupId)) IsModified = true;
            }
        }

        public void UnassignVirtualCteBallastGroupFromVirtualCteBallast(Guid groupId, Guid deviceId)
        {
            lock (_syncRoot)
            {
                if (ConfigDevices.TryGetValue(deviceId, out var ballast) && ballast.GroupIds.Remove(groupId)) IsModified = true;
            }
        }

        /// <summary>
        /// Makes exactly these ballasts the members of the group.
        /// </summary>
        public void UpdateVirtualCteBallastGroupMembers(Guid groupId, HashSet<Guid> allMemberDevices)
        {
            lock (_syncRoot)
            {
                if (!_groups.ContainsKey(groupId)) return;

                foreach (var ballast in ConfigDevices.Values)
                {
                    bool isMember = allMemberDevices != null && allMemberDevices.Contains(ballast.DeviceId);
                    bool changed = isMember ? ballast.GroupIds.Add(groupId) : ballast.GroupIds.Remove(groupId);
                    if (changed) IsModified = true;
                }
            }
        }

        public HashSet<Guid> GetVirtualCteBalllastsFromGroupId(Guid groupId)
        {
            lock (_syncRoot)
            {
                return new HashSet<Guid>(ConfigDevices.Values.Where(b => b.GroupIds.Contains(groupId)).Select(b => b.DeviceId));
            }
        }

        public void RegisterOnGroupTargetLightLevelChangedAction(Guid groupId, Action<Guid, double> action) => WithGroup(groupId, g => g.OnTargetLightLevelChanged = action);

        public void UnregisterOnGroupTargetLightLevelChangedAction(Guid groupId) => WithGroup(groupId, g => g.OnTargetLightLevelChanged = null);

        public void RegisterOnGroupTargetHueLevelChangedAction(Guid groupId, Action<Guid, double> action) => WithGroup(groupId, g => g.OnTargetHueLevelChanged = action);

        public void UnregisterOnGroupTargetHueLevelChangedAction(Guid groupId) => WithGroup(groupId, g => g.OnTargetHueLevelChanged = null);

        public void RegisterOnGroupTargetSaturationLevelChangedAction(Guid groupId, Action<Guid, double> action) => WithGroup(groupId, g => g.OnTargetSaturationLevelChanged = action);

        public void UnregisterOnGroupTargetSaturationLevelChangedAction(Guid groupId) => WithGroup(groupId, g => g.OnTargetSaturationLevelChanged = null);

        public void RegisterOnGroupTargetColorTemperatureChangedAction(Guid groupId, Action<Guid, ushort> action) => WithGroup(groupId, g => g.OnTargetColorTemperatureChanged = action);

        public void UnregisterOnGroupTargetColorTemperatureChangedAction(Guid groupId) => WithGroup(groupId, g => g.OnTargetColorTemperatureChanged = null);

        #endregion

        #region Solving and commands

        /// <summary>
        /// Gives each group a DALI group number on every line where it has members (in the order the
        /// groups were added, as long as the line has numbers left), works out each ballast's group
        /// membership and hands changed memberships to the line engines.
        /// </summary>
        public void SolveVirtualCteBallastConfigs()
        {
            var changed = new List<VirtualCteBallast>();
            lock (_syncRoot)
            {
                foreach (var group in _groups.Values)
                {
                    group.DaliGroupByLine.Clear();
                }

                foreach (var lineId in ConfigDevices.Values.Select(b => b.LineId).Where(id => id != Guid.Empty).Distinct())
                {
                    byte nextDaliGroup = 0;
                    foreach (var groupId in _groupOrder)
                    {
                        if (nextDaliGroup >= _maxGroupsPerLine) break;

                        if (ConfigDevices.Values.Any(b => b.LineId == lineId && b.GroupIds.Contains(groupId)))
                            _groups[groupId].DaliGroupByLine[lineId] = nextDaliGroup++;
                    }
                }

                foreach (var ballast in ConfigDevices.Values)
                {
                    uint memberInGroups = 0;
                    foreach (var groupId in ballast.GroupIds)
                    {
                        if (_groups.TryGetValue(groupId, out var group) && group.DaliGroupByLine.TryGetValue(ballast.LineId, out byte daliGroup))
                            memberInGroups |= 1u << daliGroup;
                    }

                    if (ballast.CurrentMemberInGroupsConfig == memberInGroups) continue;

                    ballast.CurrentMemberInGroupsConfig = memberInGroups;
                    changed.Add(ballast);
                }

                IsModified = false;
            }

            foreach (var ballast in changed)
            {
                _manager.UpdateAvailableBallastConfigMemberInGroups(ballast.LineId, ballast.DeviceId, ballast.CurrentMemberInGroupsConfig);
            }
        }

        /// <summary>
        /// Sends a group command to the lines of the group's members and keeps the group's target
        /// values.
        /// </summary>
        public void ExecuteAndProcessInstantGroupCommand(DaliInstantGroupCommand groupCommand)
        {
            if (groupCommand == null) return;

            VirtualCteBallastGroup group;
            List<VirtualCteBallast> members;
            lock (_syncRoot)
            {
                if (!_groups.TryGetValue(groupCommand.GroupId, out group)) return;

                members = ConfigDevices.Values.Where(b => b.GroupIds.Contains(groupCommand.GroupId)).ToList();
            }

            if (groupCommand.CommandType == DaliInstantGroupCommand.GroupCommandType.StdGoToScene)
            {
                RecallScene(group, members, groupCommand.ValueAsByte);
                return;
            }

            if (!TryCreateDeviceCommandType(groupCommand, group, out var commandType, out uint value)) return;

            foreach (var lineMembers in members.GroupBy(b => b.LineId))
            {
                var lineEngine = _manager.GetDaliLineEngine(lineMembers.Key);
                if (lineEngine == null) continue;

                if (group.DaliGroupByLine.TryGetValue(lineMembers.Key, out byte daliGroup))
                {
                    lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(DaliProtocolType.DaliStandard, DaliAddressType.Group, daliGroup, commandType, value));
                    continue;
                }

                foreach (var ballast in lineMembers.Where(b => b.ShortAddress < 64))
                {
                    lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(ballast.ProtocolType, DaliAddressType.Single, ballast.ShortAddress, commandType, value));
                }
            }

            UpdateGroupTargets(group, groupCommand);
        }

        public void ClearAllCteConfigs()
        {
            lock (_syncRoot)
            {
                ConfigDevices.Clear();
                _groups.Clear();
                _groupOrder.Clear();
                IsModified = false;
            }
        }

        public void Dispose()
        {
            ClearAllCteConfigs();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// GO TO SCENE is sent to the lines as a transaction, to the DALI group or to each member
        /// ballast.
        /// </summary>
        private void RecallScene(VirtualCteBallastGroup group, List<VirtualCteBallast> members, byte sceneNo)
        {
            if (sceneNo > 15) return;

            foreach (var lineMembers in members.GroupBy(b => b.LineId))
            {
                if (!(_manager.GetDaliLineEngine(lineMembers.Key) is DaliLineEngine lineEngine)) continue;

                var transaction = new DaliTransaction(null, lineEngine.NextSequenceTransactionId, null);
                if (group.DaliGroupByLine.TryGetValue(lineMembers.Key, out byte daliGroup))
                {
                    transaction.AddCommand(new Std1GoToScene(DaliAddressType.Group, daliGroup, sceneNo));
                    transaction.StateUpdate = new DeviceStateUpdate(DaliProtocolType.DaliStandard, DaliAddressType.Group, daliGroup, DeviceStateUpdate.UpdateType.ActualLevel);
                }
                else
                {
                    foreach (var ballast in lineMembers.Where(b => b.ShortAddress < 64))
                    {
                        transaction.AddCommand(new Std1GoToScene(DaliAddressType.Single, ballast.ShortAddress, sceneNo));
                    }
                }

                lineEngine.EnqueueTransaction(transaction);
            }
        }

        private void WithGroup(Guid groupId, Action<VirtualCteBallastGroup> action)
        {
            lock (_syncRoot)
            {
                if (_groups.TryGetValue(groupId, out var group)) action(group);
            }
        }

        private bool AreMembersInitialized(Guid groupId)
        {
            var members = ConfigDevices.Values.Where(b => b.GroupIds.Contains(groupId)).ToList();
            return members.Count > 0 && members.All(b => b.ValuesInitialized);
        }

        private static bool TryCreateDeviceCommandType(DaliInstantGroupCommand groupCommand, VirtualCteBallastGroup group,
            out DaliInstantDeviceCommand.InstantCommandType commandType, out uint value)
        {
            value = groupCommand.ValueAsUint;
            switch (groupCommand.CommandType)
            {
                case DaliInstantGroupCommand.GroupCommandType.StdSetArcValue:
                case DaliInstantGroupCommand.GroupCommandType.StdDirectArcValue:
                case DaliInstantGroupCommand.GroupCommandType.StdRampArcValue:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdSetArcValue;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdSetFadeTime:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdSetFadeTime;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdSetFadeRate:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdSetFadeRate;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdOn:
                case DaliInstantGroupCommand.GroupCommandType.StdRecallMaxLevel:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdRecallMaxLevel;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdOff:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdOff;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdUp:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdUp;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdDown:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdDown;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdStepUp:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdStepUp;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdStepDown:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdStepDown;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdStepDownAndOff:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdStepDownAndOff;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdOnAndStepUp:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdOnAndStepUp;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdRecallMinLevel:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdRecallMinLevel;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdRecallLastActiveLevel:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdGoToLastActiveLevel;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdToggleOnOff:
                    commandType = group.TargetArcValue > 0
                        ? DaliInstantDeviceCommand.InstantCommandType.StdOff
                        : DaliInstantDeviceCommand.InstantCommandType.StdRecallMaxLevel;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdIdentifyDevices:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.BaseIdentify;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdDt8SetColorTemperature:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorTemperature;
                    return true;
                case DaliInstantGroupCommand.GroupCommandType.StdDt8SetColorHsl:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.StdDt8SetColorHsl;
                    return true;
                default:
                    commandType = DaliInstantDeviceCommand.InstantCommandType.None;
                    return false;
            }
        }

        private static void UpdateGroupTargets(VirtualCteBallastGroup group, DaliInstantGroupCommand groupCommand)
        {
            switch (groupCommand.CommandType)
            {
                case DaliInstantGroupCommand.GroupCommandType.StdSetArcValue:
                case DaliInstantGroupCommand.GroupCommandType.StdDirectArcValue:
                case DaliInstantGroupCommand.GroupCommandType.StdRampArcValue:
                    SetTargetArcValue(group, groupCommand.ValueAsByte);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdOff:
                    SetTargetArcValue(group, 0);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdOn:
                case DaliInstantGroupCommand.GroupCommandType.StdRecallMaxLevel:
                    SetTargetArcValue(group, 254);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdToggleOnOff:
                    SetTargetArcValue(group, group.TargetArcValue > 0 ? (byte)0 : (byte)254);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdDt8SetColorTemperature:
                    group.TargetColorTemperature = (ushort)groupCommand.ValueAsShort;
                    group.OnTargetColorTemperatureChanged?.Invoke(group.GroupId, group.TargetColorTemperature);
                    break;
                case DaliInstantGroupCommand.GroupCommandType.StdDt8SetColorHsl:
                    DaliGeneric.UIntToAhsl(groupCommand.ValueAsUint, out byte _, out byte hue, out byte saturation, out byte lightness);
                    group.TargetHue = hue;
                    group.TargetSaturation = saturation;
                    group.OnTargetHueLevelChanged?.Invoke(group.GroupId, hue);
                    group.OnTargetSaturationLevelChanged?.Invoke(group.GroupId, saturation);
                    break;
            }
        }

        private static void SetTargetArcValue(VirtualCteBallastGroup group, byte arcValue)
        {
            group.TargetArcValue = arcValue;
            group.OnTargetLightLevelChanged?.Invoke(group.GroupId, arcValue);
        }

        #endregion
    }
}
