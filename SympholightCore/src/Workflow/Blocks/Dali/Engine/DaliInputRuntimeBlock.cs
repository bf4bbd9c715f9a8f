/*
 * Base for runtime blocks that react to input signals from a DALI device. The block looks up the
 * line engine of its live DALI device through ExternalDaliManager by LineEngineId and subscribes
 * to that engine's DeviceInputSignal. It re-subscribes when the device or target changes and
 * unsubscribes on destroy. One engine raises signals for every device on its line, so the handler
 * keeps only signals whose id equals the block's target Guid. Those signals go to one of two
 * abstract handlers, chosen by protocol type, and subclasses decide through IsSystemDeviceType
 * which device types may subscribe at all.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Interfaces.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    internal abstract class DaliInputRuntimeBlock : DeviceBasedRuntimeBlock
    {
        #region Private Fields

        private readonly ExternalDaliManager _externalDaliManager;
        /// <summary>
        /// Target compared against incoming signal ids. While it is Guid.Empty, no signal is passed
        /// on.
        /// </summary>
        private Guid _targetGuid;

        #endregion

        protected DaliInputRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IBlockType blockType, IDevicesManager devicesManager, ExternalDaliManager externalDaliManager,
                                 Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId)
            : base(owner, notifyInitialized, blockType, devicesManager, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            if (externalDaliManager == null) throw new ArgumentNullException("externalDaliManager");
            _targetGuid = targetId;
            _externalDaliManager = externalDaliManager;
            // This runs the subclass override of IsSystemDeviceType before the subclass
            // constructor body has run. Overrides must therefore not depend on fields the subclass
            // constructor sets.
            ConnectEventHandler();
        }

        #region LifeCyle

        protected override void OnDestroy()
        {
            base.OnDestroy();
            DisconnectEventHandler();
        }

        protected override void OnManagedDeviceChanged(IManagedDevice oldDevice, IManagedDevice newDevice)
        {
            // Both calls read the device currently held in Device, so the subscription follows
            // whatever device is current when this runs.
            DisconnectEventHandler();
            ConnectEventHandler();
        }

        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            DisconnectEventHandler();
            // The base handler runs first, and only then is the local target Guid recomputed. A
            // non-empty id that is not a valid Guid throws a FormatException from the Guid
            // constructor.
            base.OnTargetIdChanged(newTargetId, oldTargetId);
            _targetGuid = string.IsNullOrEmpty(newTargetId) ? Guid.Empty : new Guid(newTargetId);
            // With no target every signal would be filtered out anyway, so the block stays
            // unsubscribed.
            if (_targetGuid != Guid.Empty)
            {
                ConnectEventHandler();
            }
        }

        protected override void OnLiveDeviceChanged(ILiveDevice oldDevice, ILiveDevice newDevice)
        {
            // No disconnect is needed first, because ConnectEventHandler itself removes the
            // handler before adding it.
            ConnectEventHandler();
        }

        #endregion

        #region State Machine

        protected void ConnectEventHandler()
        {
            var liveDaliDevice = Device?.LiveDevice as ILiveDaliDevice;
            // Subscribes only when a live DALI device exists and the subclass accepts its type.
            // Otherwise the call does nothing.
            if (liveDaliDevice != null && IsSystemDeviceType(liveDaliDevice.Type))
            {
                ConnectEventHandler(liveDaliDevice);
            }
        }

        protected void ConnectEventHandler(ILiveDaliDevice device)
        {
            // An unknown line engine id makes the manager return null, and then no subscription is
            // made.
            var daliLineEngine = _externalDaliManager?.GetDaliLineEngine(device.Identifier.LineEngineId);
            if(daliLineEngine != null)
            {
                // Removing before adding keeps at most one copy of this handler on the engine.
                // Repeated connects therefore never deliver a signal twice.
                daliLineEngine.DeviceInputSignal -= HandleLineEngineDeviceInputSignal;
                daliLineEngine.DeviceInputSignal += HandleLineEngineDeviceInputSignal;
            }
        }

        protected void DisconnectEventHandler()
        {
            if (_externalDaliManager != null)
            {
                var liveDaliDevice = Device?.LiveDevice as ILiveDaliDevice;
                if (liveDaliDevice != null)
                {
                    var daliLineEngine = _externalDaliManager.GetDaliLineEngine(liveDaliDevice.Identifier.LineEngineId);
                    if (daliLineEngine != null)
                    {
                        daliLineEngine.DeviceInputSignal -= HandleLineEngineDeviceInputSignal;
                    }
                }
            }
        }

        public abstract bool IsSystemDeviceType(ISystemDeviceType type);

        /// <summary>
        /// Shared by every device on the line engine, so each signal is checked against this
        /// block's target before any work is done.
        /// </summary>
        private void HandleLineEngineDeviceInputSignal(object sender, DaliInputSignalEventArgs e)
        {
            switch (e.ProtocolType)
            {
                // Syrovio signals are matched on DeviceId and standard DALI signals on InstanceId.
                // An empty id never matches, even when the target is also empty. Other protocol
                // types fall through and are ignored.
                case DaliProtocolType.SyrovioInput:
                {
                    var osmSignalEvent = e as DaliOsmInputSignalEventArgs;
                    if (osmSignalEvent != null && e.DeviceId == _targetGuid && e.DeviceId != Guid.Empty)
                    {
                        HandleOsmDeviceInputChanged(osmSignalEvent);
                    }
                    break;
                }
                case DaliProtocolType.DaliInput:
                {
                    var stdSignalEvent = e as DaliStdInputSignalEventArgs;
                    if (stdSignalEvent != null && (stdSignalEvent.InstanceId == _targetGuid && stdSignalEvent.InstanceId != Guid.Empty))
                    {
                        HandleStdDeviceInputChanged(stdSignalEvent);
                    }
                    break;
                }
            }
        }

        protected abstract void HandleOsmDeviceInputChanged(DaliOsmInputSignalEventArgs e);

        protected abstract void HandleStdDeviceInputChanged(DaliStdInputSignalEventArgs e);

        #endregion
    }
}
