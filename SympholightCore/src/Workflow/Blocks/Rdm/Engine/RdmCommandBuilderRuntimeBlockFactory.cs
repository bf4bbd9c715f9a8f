/*
 * Creates RdmCommandBuilderRuntimeBlock instances for the RdmCommandBuilderBlock type, passing the
 * same template library manager to every block it makes.
 */
namespace SympholightCore.Workflow.Blocks.Rdm.Engine
{
    using System;
    using Torverex.Contracts.Internal.RdmCommand;
    using SympholightCore.Workflow.Blocks.Rdm.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model;

    internal sealed class RdmCommandBuilderRuntimeBlockFactory : RuntimeBlockFactory
    {
        /// <summary>
        /// Held only so it can be passed on; all created blocks share this one instance.
        /// </summary>
        private readonly IRdmCommandTemplateLibraryManager _rdmCommandTemplateLibraryManager;

        public RdmCommandBuilderRuntimeBlockFactory(IRdmCommandTemplateLibraryManager rdmCommandTemplateLibraryManager)
            : base(RdmCommandBuilderBlock.Type)
        {
            this._rdmCommandTemplateLibraryManager = rdmCommandTemplateLibraryManager;
        }

        /// <summary>
        /// Supplies its own ManufacturedType as the block type and forwards the remaining workflow
        /// arguments unchanged.
        /// </summary>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, Object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new RdmCommandBuilderRuntimeBlock(owner, notifyInitialized, ManufacturedType, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, this._rdmCommandTemplateLibraryManager);
        }
    }
}
