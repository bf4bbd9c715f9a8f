/*
 * Builds DeviceAccessRuntimeBlock instances from design-time device access blocks and owns the one
 * editable cache they all share. The cache exists only after CacheIdentifier has been set.
 * Changing the identifier flushes and unregisters the previous cache, then creates a new one.
 * Blocks created before any identifier is set receive a null cache, and blocks created earlier
 * keep the cache instance they were given.
 */
using System;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces;
using SympholightCore.Cache;
using SympholightCore.Cache.DeviceAccessBlock;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal sealed class DeviceAccessRuntimeBlockFactory : DeviceBasedRuntimeBlockFactory
    {
        private readonly CacheManager _cacheManager;
        private string _cacheIdentifier;

        public DeviceAccessRuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, FunctionalInterfaceProvider interfaceProvider, CacheManager cacheManager)
            : base(DeviceAccessBlock.Type, devicesManager, designTimeWorkflow, interfaceProvider)
        {
            _cacheManager = cacheManager;
        }

        public DeviceAccessBlockEditableCache DeviceAccessBlockEditableCache { get; private set; }

        public string CacheIdentifier
        {
            get { return _cacheIdentifier; }
            set
            {
                // Setting the same value, including null to null, leaves the existing cache
                // untouched.
                if (value == _cacheIdentifier)
                {
                    return;
                }

                _cacheIdentifier = value;

                if (DeviceAccessBlockEditableCache != null)
                {
                    // The cache is written before being unregistered, so its pending data is
                    // persisted.
                    DeviceAccessBlockEditableCache.WriteToDisk();
                    _cacheManager.UnRegisterCache(DeviceAccessBlockEditableCache);
                    DeviceAccessBlockEditableCache = null;
                }

                // A new cache is created for whatever identifier was assigned.
                DeviceAccessBlockEditableCache = new DeviceAccessBlockEditableCache(_cacheManager, _cacheIdentifier);
            }
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            DeviceAccessRuntimeBlock runtimeBlock = null;

            // Returns null when the id does not belong to a DeviceAccessDesignTimeBlock.
            var block = _designTimeWorkflow.FindBlockByBlockId(blockId) as DeviceAccessDesignTimeBlock;
            if (block != null)
            {
                // An empty TargetId becomes Guid.Empty. A non-empty value must be a valid Guid
                // string, or new Guid throws a FormatException.
                var targetId = string.IsNullOrEmpty(block.TargetId) ? Guid.Empty : new Guid(block.TargetId);

                runtimeBlock = new DeviceAccessRuntimeBlock(owner, notifyInitialized, _devicesManager, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetId, DeviceAccessBlockEditableCache);
            }

            return runtimeBlock;
        }
    }
}
