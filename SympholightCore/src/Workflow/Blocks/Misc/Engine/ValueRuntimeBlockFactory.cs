/*
 * Creates value-block runtime blocks and owns the persistent value cache they use. Setting
 * CacheIdentifier saves and unregisters the previous cache and creates a new one; each block
 * receives whatever cache is current at its creation and keeps it.
 */
using System;
using SympholightCore.AppConfiguration;
using SympholightCore.Cache.ValueBlock;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class ValueRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly CoreLifetimeManager _coreLifetimeManager;
        private string _cacheIdentifier;

        public ValueRuntimeBlockFactory(CoreLifetimeManager coreLifetimeManager) : base(ValueBlock.Type)
        {
            _coreLifetimeManager = coreLifetimeManager;
        }


        /// <summary>
        /// Null until CacheIdentifier is first set to a value other than null; blocks created
        /// before that receive null.
        /// </summary>
        public ValueBlockEditableCache ValueBlockEditableCache { get; private set; }


        public string CacheIdentifier
        {
            get => _cacheIdentifier;
            set
            {
                // Setting the same identifier again keeps the existing cache untouched.
                if (value == _cacheIdentifier)
                {
                    return;
                }

                _cacheIdentifier = value;

                // The old cache is written to disk and unregistered before being replaced.
                if (ValueBlockEditableCache != null)
                {
                    ValueBlockEditableCache.WriteToDisk();

                    _coreLifetimeManager.CacheManager.UnRegisterCache(ValueBlockEditableCache);

                    ValueBlockEditableCache = null;
                }

                ValueBlockEditableCache = new ValueBlockEditableCache(_coreLifetimeManager.CacheManager, _cacheIdentifier);
            }
        }


        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new ValueRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, ValueBlockEditableCache);
        }
    }
}
