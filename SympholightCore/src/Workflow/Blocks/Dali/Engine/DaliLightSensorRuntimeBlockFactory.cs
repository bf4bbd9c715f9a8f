/*
 * Creates DaliLightSensorRuntimeBlock instances for the workflow engine. The constructor takes the
 * system model, the devices manager, the design-time workflow and the ExternalDaliManager, and all
 * four must be non-null. For a requested block id the factory finds the design-time light sensor
 * block and converts its TargetId string to a Guid. It then builds the runtime block with the
 * shared services and that target, and returns null when no matching block exists.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    internal sealed class DaliLightSensorRuntimeBlockFactory : RuntimeBlockFactory
    {
        #region Private Fields

        private readonly IDevicesManager _devicesManager;
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;
        private readonly ExternalDaliManager _externalDaliManager;
        private readonly ISystemModel _systemModel;

        #endregion

        #region Constructor(s)

        public DaliLightSensorRuntimeBlockFactory(ISystemModel systemModel, IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, ExternalDaliManager externalDaliManager)
            : base(DaliLightSensorBlock.Type)
        {
            // Each dependency is checked here, so the runtime blocks built later can use the
            // system model and the managers without null checks of their own.
            if (systemModel == null) throw new ArgumentNullException("systemModel");
            if (devicesManager == null) throw new ArgumentNullException("devicesManager");
            if (designTimeWorkflow == null) throw new ArgumentNullException("designTimeWorkflow");
            if (externalDaliManager == null) throw new ArgumentNullException("externalDaliManager");

            _systemModel = systemModel;
            _devicesManager = devicesManager;
            _designTimeWorkflow = designTimeWorkflow;
            _externalDaliManager = externalDaliManager;
        }

        #endregion

        #region Implementation of IRuntimeBlockFactory

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            DaliLightSensorRuntimeBlock runtimeBlock = null;
            // Returns null when the id is unknown or belongs to a block of another type.
            var block = _designTimeWorkflow.FindBlockByBlockId(blockId) as DaliLightSensorDesignTimeBlock;
            if (block != null)
            {
                // Null or empty means no target. A non-empty string that is not a valid Guid
                // throws a FormatException from the Guid constructor.
                var targetGuid = string.IsNullOrEmpty(block.TargetId) ? Guid.Empty : new Guid(block.TargetId);
                runtimeBlock = new DaliLightSensorRuntimeBlock(owner, notifyInitialized, _systemModel, _devicesManager, _externalDaliManager, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetGuid);
            }

            return runtimeBlock;
        }

        #endregion
    }
}
