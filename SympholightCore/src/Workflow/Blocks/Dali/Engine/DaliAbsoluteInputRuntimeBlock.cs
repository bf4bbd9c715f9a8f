/*
 * Runtime workflow block for absolute DALI standard inputs. It passes its construction arguments,
 * together with the absolute-input block type, to the generic input base, and it narrows device
 * matching to the absolute standard input type.
 */
using System;

using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Dali;

using SympholightCore.DaliSL;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    internal sealed class DaliAbsoluteInputRuntimeBlock : DaliGenericInputRuntimeBlock
    {
        internal DaliAbsoluteInputRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IDevicesManager devicesManager,
            ExternalDaliManager externalDaliManager, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance, Guid targetId)
            : base(Model.DaliAbsoluteInputBlock.Type, owner, notifyInitialized, devicesManager, externalDaliManager, blockId, designTimeBlockIdentifier,
                scheduleMode, scheduleInstance, targetId)
        {
        }

        /// <summary>
        /// Only the absolute standard input type matches, so a device of any other input type is
        /// not taken by this block.
        /// </summary>
        public override bool IsSystemDeviceType(ISystemDeviceType type) => type == DaliStdInputTypes.DaliStdInputAbsolute;
    }
}
