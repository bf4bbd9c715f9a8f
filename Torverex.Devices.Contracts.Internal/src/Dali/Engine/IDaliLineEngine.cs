/*
 * Declares the engine for one DALI line. Incoming frames arrive through
 * OnDaliCommandFrameReceived. An IDaliLineEngineObserver, set through Observer or
 * RegisterObserver, is the receiver of frames bound for the controller, tagged with a line Guid.
 * The engine has its own thread and task mode. It holds device configurations keyed by protocol
 * type, short address and instance number, acts on real devices by short address, and reports
 * changes to devices, configurations, properties and inputs through events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    /// <summary>
    /// This interface manages the commands received from the Dali Line Controller and send commands
    /// desired by the player and Dali Configuration to the Dali Line Controller.
    /// Interface provides independence from Controller, so that various Controllers can issue their own Frame Commands
    /// through a common Dali Device Manager and get the desired confirmation events.
    /// </summary>
    public interface IDaliLineEngine
    {
        /// <summary>
        /// Can be set directly here or through RegisterObserver; both take an
        /// IDaliLineEngineObserver.
        /// </summary>
        IDaliLineEngineObserver Observer { get; set; }

        DaliLineEngineEventArgs.DaliLineEngineEventType LastLineEngineEventType { get; }

        Guid Id { get; set; }

        byte LineNo { get; }

        DaliLineInputType LineInputType { get; set; }

        bool HasInvalidInputDevices { get; }

        string DisplayName { get; set; }

        DaliThreadState ThreadState { get; }

        TaskManageType TaskManageMode { get; set; }

        event EventHandler<DaliDevicesEventArgs> ConfigsChanged;

        event EventHandler<DaliDevicesEventArgs> DevicesChanged;

        event EventHandler<DaliDevicePropertyEventArgs> DevicePropertyChanged;

        event EventHandler<DaliInputSignalEventArgs> DeviceInputSignal;

        event EventHandler<DaliLineEngineEventArgs> LineEngineChanged;

        event EventHandler<bool> UnaddressedDevicesPresentChanged;

        event PropertyChangedEventHandler PropertyChanged;

        void RegisterObserver(IDaliLineEngineObserver observer);
        
        /// <summary>
        /// Pairs with StopEngineThread; ThreadState reports BeforeExecute, Executing or Stopped.
        /// </summary>
        void StartEngineThread();

        void StopEngineThread();
        
        void Connect(byte lineNo);

        void Disconnect();

        /// <summary>
        /// startParams is untyped: the keys are strings and the values are objects, so checking
        /// what each task receives is left to the implementation.
        /// </summary>
        void SwitchToTask(EngineTaskType taskType, Dictionary<string, object> startParams);

        void SetSingleDeviceIdentifying(DaliProtocolType protocolType, byte shortAddress, bool isIdentifying);

        void UpdateMemberInGroupsDeviceConfig(Guid deviceId, uint memberInGroups);

        /// <summary>
        /// inputInstances maps a byte key to an input instance type and a Guid. configParams is a
        /// list of DaliKeyValuePair settings.
        /// </summary>
        void AssignDeviceConfig(DaliProtocolType protocolType, byte shortAddress, byte instanceNo, Guid deviceId,
            DaliDeviceType deviceType, Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> inputInstances, List<DaliKeyValuePair> configParams);

        void RemoveDeviceConfig(DaliProtocolType protocolType, byte shortAddress, byte instanceNo);

        void ClearDeviceConfigs(DaliProtocolType protocolType);

        /// <summary>
        /// The RealDevice methods pick a device only by protocol type and short address. The config
        /// methods also take an instance number, and AssignDeviceConfig takes a device ID as well.
        /// </summary>
        void DeleteRealDeviceShortAddress(DaliProtocolType protocolType, byte shortAddress);

        void ModifyRealDeviceShortAddress(DaliProtocolType protocolType, byte oldShortAddress, byte newShortAddress);

        void RescanRealDevice(DaliProtocolType protocolType, byte shortAddress);

        void ResetRealDevice(DaliProtocolType protocolType, byte shortAddress);

        void RemoveRealDevice(DaliProtocolType protocolType, byte shortAddress);

        void ExecuteDeviceInstantCommand(DaliInstantDeviceCommand command);

        /// <summary>
        /// Has the (sender, args) event handler shape, so it can be subscribed directly to a frame
        /// event.
        /// </summary>
        void OnDaliCommandFrameReceived(object sender, ValueEventArgs<IDaliCommandFrame> e);

        void OnNeedDeviceRescan(object sender, EventArgs eventArgs);
    }
}
