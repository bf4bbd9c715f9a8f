/*
 * Builds system status runtime blocks for the workflow engine, holding the services each new block
 * needs and handing them to the block constructor. The startup timestamp is taken once, when the
 * factory is constructed, so every block it creates shares the same uptime origin.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.OldRenderEngine.Engine.Core;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using Torverex.Content.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// Factory registered under the system status block type; it is the only place that supplies
    /// the hardware base and timestamp to the block.
    /// </summary>
    internal sealed class SystemStatusRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly ISympholightConfigurationInternal _configuration;
        private readonly SympholightHardwareBase _hardwareBase;
        private readonly IDevicesManager _devicesManager;
        private readonly EngineCore _engineCore;
        private readonly long _startupTimestamp;
        private readonly IPlatformFeatures _platformFeatures;
        private readonly IShowFileManager _showFileManager;
        private readonly RuntimeContent _runtimeContent;

        public SystemStatusRuntimeBlockFactory(
            ISympholightConfigurationInternal configuration,
            SympholightHardwareBase hardwareBase,
            IDevicesManager devicesManager,
            EngineCore engineCore,
            IPlatformFeatures platformFeatures,
            IShowFileManager showFileManager,
            RuntimeContent runtimeContent)
            : base(SystemStatusBlock.Type)
        {
            _configuration = configuration;
            _hardwareBase = hardwareBase;
            _devicesManager = devicesManager;
            _engineCore = engineCore;
            // Captured here rather than per block, so a block created later still reports uptime
            // counted from factory creation.
            _startupTimestamp = HighResolutionCounter.Microseconds;
            _platformFeatures = platformFeatures;
            _showFileManager = showFileManager;
            _runtimeContent = runtimeContent;
        }

        /// <summary>
        /// Each call creates a new block; the engine-supplied identity arguments are passed through
        /// unchanged ahead of the shared services.
        /// </summary>
        internal override RuntimeBlock CreateRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentificator,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
        {
            return new SystemStatusRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance,
                _configuration, _hardwareBase, _devicesManager, _engineCore, _startupTimestamp, _platformFeatures, _showFileManager, _runtimeContent);
        }
    }
}
