/*
 * Creates runtime instances of the RDM observer block. Each instance receives the updater manager,
 * layout model and RDM manager that were given to this factory.
 */
using Torverex.Devices.Arrangement;
using Torverex.Devices.Interfaces.Rdm;
using SympholightCore.Workflow.Blocks.Rdm.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Rdm.Engine
{
    internal sealed class RdmObserverRuntimeBlockFactory : RuntimeBlockFactory
    {
        #region Fields

        private readonly RdmObserverBlockUpdaterManager _blockUpdaterManager;
        private readonly LayoutModel _layoutModel;
        private readonly SympholightRdmManager _rdmManager;

        #endregion

        #region Constructor

        public RdmObserverRuntimeBlockFactory(RdmObserverBlockUpdaterManager blockUpdaterManager, LayoutModel layoutModel, SympholightRdmManager rdmManager) : 
            base(RdmObserverBlock.Type)
        {
            _blockUpdaterManager = blockUpdaterManager;
            _layoutModel = layoutModel;
            _rdmManager = rdmManager;
        }

        #endregion

        #region Internal members

        /// <summary>
        /// Every block created by this factory shares the same three collaborators, and the final
        /// constructor argument is always null.
        /// </summary>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new RdmObserverRuntimeBlock(owner, notifyInitialized, ManufacturedType, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, _blockUpdaterManager, _layoutModel, _rdmManager, null);
        }

        #endregion
    }
}
