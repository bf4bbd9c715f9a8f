/*
 * Tracks DALI interface devices and line engines, each keyed by Guid, and forwards every virtual
 * device and group edit to one VirtualCteBallastDevices store that is built with a reference back
 * to this manager. Most edit methods take updateLineEngines (default true). When it is true,
 * CreateBallastsMemberOfGroups runs afterwards and re-solves the configs only if the store reports
 * IsModified. Passing false lets a caller batch several edits and solve once at the end. Each
 * engine added by AddDaliLine is subscribed to ConfigsChanged, which mirrors short-address changes
 * back into the store, and to LineEngineChanged, from which the manager derives a
 * Ready/Initializing state and raises ManagerStateChanged on each transition.
 */
namespace Torverex.Dali
{
    using System;
    using System.Collections.Generic;
    using Torverex.Dali.Engine;
    using Torverex.Devices.Contracts.Internal.Dali.Engine;
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

    public class DaliManager : IDisposable
    {
        /// <summary>
        /// Owns all virtual ballast and group data. It is created once in the constructor and
        /// disposed in Dispose after Clear.
        /// </summary>
        private readonly VirtualCteBallastDevices _virtualCteBallastDevices;
        /// <summary>
        /// Interface devices are only added and removed here. RemoveDaliLine also walks this
        /// dictionary to reset the removed line on every device.
        /// </summary>
        private readonly Dictionary<Guid, DaliInterfaceDevice> _daliInterfaceDevices = new Dictionary<Guid, DaliInterfaceDevice>();
        /// <summary>
        /// Holds line engines keyed by line id. The same instance is exposed through LineEngines.
        /// </summary>
        private readonly Dictionary<Guid, IDaliLineEngine> _daliLineEngines = new Dictionary<Guid, IDaliLineEngine>();
        private bool _isDisposed;
        /// <summary>
        /// DaliLineEngine_LineEngineChanged reads this backing field directly. Writes go through
        /// ManagerState so that ManagerStateChanged fires.
        /// </summary>
        private DaliManagerState _managerState;

        public DaliManager()
        {
            // Ready is the enum's first member and so equals the field's default. The setter
            // therefore sees no change and raises no event here.
            ManagerState = DaliManagerState.Ready;
            _virtualCteBallastDevices = new VirtualCteBallastDevices(this);
        }

        public enum DaliManagerState
        {
            Ready,
            Initializing
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy. Entries added or removed through it skip
        /// the event wiring done in AddDaliLine and RemoveDaliLine.
        /// </summary>
        public Dictionary<Guid, IDaliLineEngine> LineEngines => _daliLineEngines;

        public DaliManagerState ManagerState
        {
            get => _managerState;
            set
            {
                // Assigning the current value is a no-op, so ManagerStateChanged fires only on a
                // real Ready/Initializing transition.
                if (_managerState == value)
                {
                    return;
                }

                _managerState = value;
                FireManagerStateChanged();
            }
        }

        public event EventHandler<DaliManagerState> ManagerStateChanged;

        public event EventHandler<Guid> VirtualGroupIsInitialized;

        public event EventHandler<DaliVirtualGroupTargetLightLevelEventArgs> VirtualGroupTargetLightLevelChanged;

        public void Dispose()
        {
            // A second Dispose call does nothing.
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            // Engines are detached and disposed by Clear before the virtual store itself is
            // disposed.
            Clear();
            _virtualCteBallastDevices?.Dispose();
        }

        public void Clear()
        {
            // Wipes the store's CTE configs and then disposes every line engine. Interface devices
            // stay registered.
            _virtualCteBallastDevices.ClearAllCteConfigs();

            foreach (var daliLineEngine in LineEngines.Values)
            {
                daliLineEngine.LineEngineChanged -= DaliLineEngine_LineEngineChanged;
                ((IDisposable)daliLineEngine).Dispose();
            }

            // The dictionary is emptied only after the loop, because removing entries while
            // enumerating Values would throw InvalidOperationException.
            LineEngines.Clear();
        }

        public void ExecuteInstantGroupCommand(DaliInstantGroupCommand groupCommand)
        {
            _virtualCteBallastDevices.ExecuteAndProcessInstantGroupCommand(groupCommand);
        }

        /// <summary>
        /// Returns false with memberinGroups left at 0 when the store has no virtual ballast for
        /// deviceId. Otherwise it copies the ballast's CurrentMemberInGroupsConfig.
        /// </summary>
        public bool GetVirtualDeviceMemberInGroupsConfig(Guid deviceId, out uint memberinGroups)
        {
            memberinGroups = 0;
            var virtualCteBallast = _virtualCteBallastDevices.GetVirtualCteBallast(deviceId);
            if (virtualCteBallast == null)
            {
                return false;
            }

            memberinGroups = virtualCteBallast.CurrentMemberInGroupsConfig;
            return true;
        }

        public DaliInterfaceDevice AddDaliInterface(Guid id, int lineCount)
        {
            // A duplicate id returns null instead of throwing, and the device already registered
            // is left untouched.
            if (_daliInterfaceDevices.ContainsKey(id))
            {
                return null;
            }

            var daliDevice = new DaliInterfaceDevice(id, lineCount);
            _daliInterfaceDevices.Add(id, daliDevice);
            return daliDevice;
        }

        public void RemoveDaliInterface(Guid id)
        {
            // An unknown id is silently ignored.
            if (!_daliInterfaceDevices.ContainsKey(id))
            {
                return;
            }

            _daliInterfaceDevices.Remove(id);
        }

        public IDaliLineEngine GetDaliLineEngine(Guid id)
        {
            // Returns null for an unknown line id rather than throwing KeyNotFoundException.
            if (!LineEngines.ContainsKey(id))
            {
                return null;
            }

            return LineEngines[id];
        }

        public IDaliLineEngine AddDaliLine(Guid lineId, DaliLineInputType lineInputType, TaskManageType taskManageType)
        {
            // A duplicate lineId returns null, and the existing engine keeps its handlers and
            // mode.
            if (LineEngines.ContainsKey(lineId))
            {
                return null;
            }

            // The factory receives this manager, so the engine is created knowing its owner. It is
            // stored before handlers are attached, and TaskManageMode is set last.
            IDaliLineEngine lineEngine = DaliObjectFactory.CreateDaliLineEngine(this, lineId, lineInputType);
            LineEngines.Add(lineId, lineEngine);
            lineEngine.ConfigsChanged += OnVirtualDevicesChanged;
            lineEngine.LineEngineChanged += DaliLineEngine_LineEngineChanged;
            lineEngine.TaskManageMode = taskManageType;
            return lineEngine;
        }

        public void RemoveDaliLine(Guid lineId)
        {
            if (!LineEngines.ContainsKey(lineId))
            {
                return;
            }

            // Shutdown order: stop the engine thread, detach both handlers so that no further
            // events reach the manager, reset this line on every interface device, stop the thread
            // again, then remove and dispose the engine.
            var lineEngine = LineEngines[lineId];
            lineEngine.StopEngineThread();
            lineEngine.ConfigsChanged -= OnVirtualDevicesChanged;
            lineEngine.LineEngineChanged -= DaliLineEngine_LineEngineChanged;
            foreach (var daliInterfaceDevice in _daliInterfaceDevices)
            {
                daliInterfaceDevice.Value.ResetLineById(lineId);
            }

            lineEngine.StopEngineThread();
            LineEngines.Remove(lineId);
            ((IDisposable)lineEngine).Dispose();
        }

        public void SetMaximalGroupsPerLine(int count)
        {
            // This only stores the limit on the virtual store. It does not re-solve configs.
            _virtualCteBallastDevices.MaxGroupsPerLine = count;
        }

        public void AddVirtualDevice(Guid deviceId, Guid lineId, DaliBallastColorType deviceColorType, DaliProtocolType protocolType, byte shortAddress, string displayName = "", bool updateLineEngines = true)
        {
            _virtualCteBallastDevices.AddVirtualCteBallast(deviceId, lineId, deviceColorType, protocolType, shortAddress, displayName);
            if (updateLineEngines)
            {
                // With updateLineEngines false, the edit stays pending until a later
                // CreateBallastsMemberOfGroups call.
                this.CreateBallastsMemberOfGroups();
            }
        }

        public void UpdateVirtualDeviceShortAddress(Guid deviceId, Guid lineId, DaliProtocolType protocolType, byte shortAddress, bool updateLineEngines = true)
        {
            _virtualCteBallastDevices.UpdateVirtualCteBallastShortAddress(deviceId, lineId, protocolType, shortAddress);
            if (updateLineEngines)
            {
                this.CreateBallastsMemberOfGroups();
            }
        }

        public void UpdateVirtualDeviceDisplayName(Guid deviceId, string displayName)
        {
            // Name changes never trigger a re-solve.
            _virtualCteBallastDevices.UpdateVirtualCteBallastName(deviceId, displayName);
        }

        public void UpdateVirtualDeviceColorType(Guid deviceId, DaliBallastColorType deviceColorType, bool updateLineEngines = true)
        {
            _virtualCteBallastDevices.UpdateVirtualCteBallastCtems(deviceId, deviceColorType);
            if (updateLineEngines)
            {
                this.CreateBallastsMemberOfGroups();
            }
        }

        public void RemoveVirtualDevice(Guid deviceId, bool updateLineEngines = true)
        {
            _virtualCteBallastDevices.RemoveVirtualCteBallast(deviceId);
            if (updateLineEngines)
            {
                this.CreateBallastsMemberOfGroups();
            }
        }

        public void AddVirtualGroup(Guid groupId, string displayName = "", bool updateLineEngines = true)
        {
            _virtualCteBallastDevices.AddVirtualCteBallastGroup(groupId, displayName);
            if (updateLineEngines)
            {
                this.CreateBallastsMemberOfGroups();
            }
        }

        public void RemoveVirtualGroup(Guid groupId, bool updateLineEngines = true)
        {
            _virtualCteBallastDevices.RemoveVirtualCteBallastGroup(groupId);
            if (updateLineEngines)
            {
                this.CreateBallastsMemberOfGroups();
            }
        }

        public void UpdateVirtualGroupDisplayName(Guid groupId, string displayName)
        {
            // Like the device rename, this never triggers a re-solve.
            _virtualCteBallastDevices.UpdateVirtualCteBallastGroupName(groupId, displayName);
        }

        public void AssignVirtualGroupToVirtualDevice(Guid groupId, Guid deviceId, bool updateLineEngines = true)
        {
            _virtualCteBallastDevices.AssignVirtualCteBallastGroupToVirtualCteBallast(groupId, deviceId);
            if (updateLineEngines)
            {
                this.CreateBallastsMemberOfGroups();
            }
        }

        public void UnassignVirtualGroupFromVirtualDevice(Guid groupId, Guid deviceId, bool updateLineEngines = true)
        {
            _virtualCteBallastDevices.UnassignVirtualCteBallastGroupFromVirtualCteBallast(groupId, deviceId);
            if (updateLineEngines)
            {
                this.CreateBallastsMemberOfGroups();
            }
        }

        public void UpdateVirtualGroupMembers(Guid groupId, HashSet<Guid> allMemberDevices, bool updateLineEngines = true)
        {
            _virtualCteBallastDevices.UpdateVirtualCteBallastGroupMembers(groupId, allMemberDevices);
            if (updateLineEngines)
            {
                this.CreateBallastsMemberOfGroups();
            }
        }

        /// <summary>
        /// The callback is keyed by groupId. The matching Unregister call takes only the group id.
        /// The hue, saturation and colour-temperature pairs below follow the same pattern.
        /// </summary>
        public void RegisterVirtualGroupTargetLightLevelChangedAction(Guid groupId, Action<Guid, double> actionOnTargetLightLevelChanged)
        {
            _virtualCteBallastDevices.RegisterOnGroupTargetLightLevelChangedAction(groupId, actionOnTargetLightLevelChanged);
        }

        public void UnregisterVirtualGroupTargetLightLevelChangedAction(Guid groupId)
        {
            _virtualCteBallastDevices.UnregisterOnGroupTargetLightLevelChangedAction(groupId);
        }

        public void RegisterVirtualGroupTargetHueLevelChangedAction(Guid groupId, Action<Guid, double> actionOnTargetHueLevelChanged)
        {
            _virtualCteBallastDevices.RegisterOnGroupTargetHueLevelChangedAction(groupId, actionOnTargetHueLevelChanged);
        }

        public void UnregisterVirtualGroupTargetHueLevelChangedAction(Guid groupId)
        {
            _virtualCteBallastDevices.UnregisterOnGroupTargetHueLevelChangedAction(groupId);
        }

        public void RegisterVirtualGroupTargetSaturationLevelChangedAction(Guid groupId, Action<Guid, double> actionOnTargetSaturationLevelChanged)
        {
            _virtualCteBallastDevices.RegisterOnGroupTargetSaturationLevelChangedAction(groupId, actionOnTargetSaturationLevelChanged);
        }

        public void UnregisterVirtualGroupTargetSaturationLevelChangedAction(Guid groupId)
        {
            _virtualCteBallastDevices.UnregisterOnGroupTargetSaturationLevelChangedAction(groupId);
        }

        public void RegisterVirtualGroupTargetColorTemperatureChangedAction(Guid groupId, Action<Guid, ushort> actionOnTargetColorTemperatureChanged)
        {
            _virtualCteBallastDevices.RegisterOnGroupTargetColorTemperatureChangedAction(groupId, actionOnTargetColorTemperatureChanged);
        }

        public void UnregisterVirtualGroupTargetColorTemperatureChangedAction(Guid groupId)
        {
            _virtualCteBallastDevices.UnregisterOnGroupTargetColorTemperatureChangedAction(groupId);
        }

        public void CreateBallastsMemberOfGroups()
        {
            // When the store reports no modification, nothing is recomputed. Repeated calls after
            // one edit therefore solve once.
            if (_virtualCteBallastDevices.IsModified)
            {
                _virtualCteBallastDevices.SolveVirtualCteBallastConfigs();
            }
        }

        public HashSet<Guid> GetVirtualDeviceIdsFromVirtualGroup(Guid groupId)
        {
            return _virtualCteBallastDevices.GetVirtualCteBalllastsFromGroupId(groupId);
        }

        public void UpdateAvailableBallastConfigMemberInGroups(Guid lineId, Guid deviceId, uint memberInGroups)
        {
            var lineEngine = GetDaliLineEngine(lineId);
            // An unknown lineId is silently ignored through the null-conditional call.
            lineEngine?.UpdateMemberInGroupsDeviceConfig(deviceId, memberInGroups);
        }

        public Guid GetTestBallastGuid()
        {
            // Returns the key of whichever pair ConfigDevices yields first, or Guid.Empty when it
            // yields none.
            foreach (var pair in _virtualCteBallastDevices.ConfigDevices)
            {
                return pair.Key;
            }

            return Guid.Empty;
        }

        public void SetVirtualDeviceValuesInitialized(Guid deviceId, bool valuesInitialized)
        {
            _virtualCteBallastDevices.SetVirtualCteBallastValuesInitialized(deviceId, valuesInitialized);
        }

        public bool CheckGroupRealBallastValuesAreInitialized(Guid groupId)
        {
            return _virtualCteBallastDevices.CheckGroupRealBallastValuesAreInitialized(groupId);
        }

        protected virtual void FireOnVirtualGroupTargetLightLevelChanged(DaliVirtualGroupTargetLightLevelEventArgs e)
        {
            VirtualGroupTargetLightLevelChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raised with only the group id as payload.
        /// </summary>
        internal void FireOnVirtualCteBallastGroupIsInitialized(Guid groupId)
        {
            if (VirtualGroupIsInitialized != null)
            {
                VirtualGroupIsInitialized(this, groupId);
            }
        }

        /// <summary>
        /// Handles ConfigsChanged from every line engine. ShortAddressSet stores the engine's
        /// reported line and address in the store. ShortAddressDelete stores line Guid.Empty with
        /// short address 255. All other event types are ignored.
        /// </summary>
        internal virtual void OnVirtualDevicesChanged(object sender, DaliDevicesEventArgs e)
        {
            switch (e.EventType)
            {
                case DaliDevicesEventArgs.DevicesEventType.ShortAddressSet:
                    _virtualCteBallastDevices.UpdateVirtualCteBallastShortAddress(e.DeviceId, e.LineEngineId, e.ProtocolType, e.ShortAddress);
                    break;
                case DaliDevicesEventArgs.DevicesEventType.ShortAddressDelete:
                    _virtualCteBallastDevices.UpdateVirtualCteBallastShortAddress(e.DeviceId, Guid.Empty, e.ProtocolType, 255);
                    break;
            }
        }

        private void FireManagerStateChanged()
        {
            ManagerStateChanged?.Invoke(this, _managerState);
        }

        private void DaliLineEngine_LineEngineChanged(object sender, DaliLineEngineEventArgs e)
        {
            // Gate step: in Ready, only initializing events go on to the scan; in Initializing,
            // only non-initializing events do. Events that cannot change the state are dropped
            // cheaply.
            switch (_managerState)
            {
                case DaliManagerState.Ready:
                    if (!IsInitializingEvent(e.EventType))
                    {
                        return;
                    }

                    break;
                case DaliManagerState.Initializing:
                    if (IsInitializingEvent(e.EventType))
                    {
                        return;
                    }

                    break;
            }

            // The scan ignores e.EventType and looks only at each engine's
            // LastLineEngineEventType. Example: lines A and B. A reports InitializingDevice while
            // the manager is Ready, so the state becomes Initializing. A then reports Ready while
            // B's last event is InitializingStates; isReady is false, and the setter sees no
            // change. When B also reaches Ready, the state flips to Ready and the event fires.
            bool isReady = true;
            foreach (var lineEngine in LineEngines)
            {
                if (IsInitializingEvent(lineEngine.Value.LastLineEngineEventType))
                {
                    isReady = false;
                    break;
                }
            }

            // When nothing is still initializing and the state is already Ready, the method
            // returns without touching the property.
            if (isReady && _managerState == DaliManagerState.Ready)
            {
                return;
            }

            ManagerState = isReady ? DaliManagerState.Ready : DaliManagerState.Initializing;
        }

        /// <summary>
        /// Ready, ErrorLimitExceed and ErrorPowerSupply count as settled, so a line in error does
        /// not hold the manager in Initializing. The seven Initializing* values count as
        /// initializing. Any other value falls through to false.
        /// </summary>
        private static bool IsInitializingEvent(DaliLineEngineEventArgs.DaliLineEngineEventType eventType)
        {
            switch (eventType)
            {
                case DaliLineEngineEventArgs.DaliLineEngineEventType.Ready:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.ErrorLimitExceed:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.ErrorPowerSupply:
                    return false;

                case DaliLineEngineEventArgs.DaliLineEngineEventType.InitializingDevice:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.InitializingMemberOfGroupsBallasts:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.InitializingRandomAddress:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.InitializingRealBallastStatus:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.InitializingRealBallastTemperature:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.InitializingRealBallastVirtualShortAddress:
                case DaliLineEngineEventArgs.DaliLineEngineEventType.InitializingStates:
                    return true;
            }

            return false;
        }
    }
}
