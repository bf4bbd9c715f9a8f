/*
 * Declares the contract for managing DALI devices, lines, groups and interfaces. Callers connect
 * bus or DALI interfaces, look lines up, start scans or addressing on a line, edit short
 * addresses, match live devices to system devices, drive groups and scenes, and register per-group
 * callbacks for target values. State and progress changes arrive through events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torverex.Base.Collections;
using Torverex.Contracts.Dali;
using Torverex.Dali;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali;
using Torverex.OldRenderEngine.Engine.Channels.Specification;

namespace SympholightCore.DaliSL
{
    public interface IExternalDaliManager
    {
        /// <summary>
        /// Dispose is a plain member, not inherited from IDisposable, so callers invoke it directly
        /// rather than through a using statement.
        /// </summary>
        void Dispose();
        ObservableRangeCollection<ISystemDevice> DaliDevices { get; }
        bool DoUpdateMemberInGroups { get; set; }
        bool DoCreateDaliGroups { get; set; }
        event EventHandler BeginDaliModelInitialize;
        event EventHandler<GroupMemberEventArgs> DaliGroupMemberChanged;
        event EventHandler<DaliLineEventArgs> DaliLineNameChanged;
        /// <summary>
        /// The argument type is nested in the concrete ExternalDaliManager class, so this contract
        /// refers to that implementation type.
        /// </summary>
        event EventHandler<ExternalDaliManager.DaliManagerStateProgress> DaliManagerStateChanged;
        event EventHandler<DaliDeviceStateEventArgs> DeviceStateChanged;
        event EventHandler EndDaliModelInitialize;
        event PropertyChangedEventHandler PropertyChanged;
        void AddDaliDevices(ISystemDevice[] devices);
        void CheckWaitingForMassInitializingDeviceCounterForZero();
        void Clear();
        void ConnectDaliInterface(IDaliInterface daliInterface);
        void ConnectInterface(IBusInterface busInterface);
        void CreateBallastsMemberOfGroups();
        void DecWaitingForMassInitializingDeviceCounter();
        /// <summary>
        /// A single device is keyed by line id, protocol type and byte short address; the DALI
        /// standard uses short addresses 0 to 63.
        /// </summary>
        void DeleteDeviceShortAddress(Guid lineId, DaliProtocolType protocolType, byte shortAddress);
        void DisconnectDaliInterface(IDaliInterface daliInterface);
        /// <summary>
        /// Disconnecting needs the line id as well, while ConnectInterface takes only the bus
        /// interface.
        /// </summary>
        void DisconnectInterface(IBusInterface busInterface, Guid lineId);
        void ExecuteGroupCommand(DaliInstantGroupCommand groupCommand);
        IManagedDevice GetAvailableManagedDevice(ILiveDaliDevice liveDevice);
        List<ChannelGroupSpec> GetBallastsGroups();
        /// <summary>
        /// Line lookup is overloaded by Guid id and by string identifier.
        /// </summary>
        ExternalDaliLine GetDaliLine(Guid id);
        ExternalDaliLine GetDaliLine(string identifier);
        ExternalDaliLine[] GetDaliLines();
        int GetDaliLinesCount();
        HashSet<Guid> GetDeviceIdsFromGroup(Guid groupId);
        List<ILiveDaliDevice[]> GetLineConnectedItems();
        IManagedDevice GetManagedDevice(ISystemDevice systemDevice);
        IManagedDevice GetManagedDevice(ILiveDaliDevice liveDevice);
        void IdentifyGroupDevices(Guid groupId, bool doIdentify);
        /// <summary>
        /// Within this contract the counter is changed by the Inc, Dec and Reset members and tested
        /// by CheckWaitingForMassInitializingDeviceCounterForZero.
        /// </summary>
        void IncWaitingForMassInitializingDeviceCounter();
        bool IsLineOnline(Guid id);
        /// <summary>
        /// Matching needs both the system and the live device, while UnMatchDevice takes only the
        /// system device; both report a bool.
        /// </summary>
        bool MatchDevice(ISystemDevice systemDevice, ILiveDaliDevice liveDaliDevice);
        void ModifyDeviceShortAddress(Guid lineId, DaliProtocolType protocolType, byte oldShortAddress, byte newShortAddress);
        /// <summary>
        /// Scenes play with a uint number on a layout group, whereas offline preview takes an int
        /// number and a device list and ends with StopOfflinePreview.
        /// </summary>
        void PlayScene(LayoutGroup editedSceneGroup, uint sceneNo);
        /// <summary>
        /// Color temperature callbacks receive a ushort, and light, hue and saturation callbacks a
        /// double; each Unregister takes only the group id, so a registration is identified by
        /// group and value kind, not by delegate.
        /// </summary>
        void RegisterVirtualGroupTargetColorTemperatureChangedAction(Guid groupId, Action<Guid, ushort> actionOnTargetColorTemperatureChanged);
        void RegisterVirtualGroupTargetHueLevelChangedAction(Guid groupId, Action<Guid, double> actionOnTargetHueLevelChanged);
        void RegisterVirtualGroupTargetLightLevelChangedAction(Guid groupId, Action<Guid, double> actionOnTargetLightLevelChanged);
        void RegisterVirtualGroupTargetSaturationLevelChangedAction(Guid groupId, Action<Guid, double> actionOnTargetSaturationLevelChanged);
        void RemoveDaliDevices(ISystemDevice[] devices);
        void RescanDevice(Guid lineId, DaliProtocolType protocolType, byte shortAddress);
        void ResetWaitingForMassInitializingDeviceCounter();
        void ResynchronizeGroups();
        /// <summary>
        /// Scan and addressing runs start per line id; StopScanOrAddressingAtDaliLine takes the
        /// same id.
        /// </summary>
        void StartAddressAllAtDaliLine(Guid lineId);
        void StartAddressUnaddressedAtDaliLine(Guid id);
        void StartPreviewOfflineScene(IReadOnlyCollection<IDeviceFunction> devices, int sceneNo);
        void StartScanAndDeleteMultipleAddressedAtDaliLine(Guid id);
        void StartScanAtDaliLine(Guid id);
        void StopOfflinePreview();
        void StopScanOrAddressingAtDaliLine(Guid id);
        void TestExecuteGroupCommand(Guid groupID, DaliInstantGroupCommand.GroupCommandType cmdType);
        bool UnMatchDevice(ISystemDevice device);
        void UnregisterVirtualGroupTargetColorTemperatureChangedAction(Guid groupId);
        void UnregisterVirtualGroupTargetHueLevelChangedAction(Guid groupId);
        void UnregisterVirtualGroupTargetLightLevelChangedAction(Guid groupId);
        void UnregisterVirtualGroupTargetSaturationLevelChangedAction(Guid groupId);
        void UpdateLineDisplayName(Guid lineId, string name);
        bool IsDaliDeviceType(ISystemDeviceType deviceType);
        bool AssignLineDeviceConfiguration(Guid lineId, byte shortAddress, IDaliDeviceConfiguration configuration);
    }
}
