/*
 * Creates MovingAverageRuntimeBlock instances through one shared Instance. It passes the base
 * factory's ManufacturedType as the block type, which is the MovingAverageBlock.Type given to the
 * base constructor.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model;
    using System;

    internal sealed class MovingAverageRuntimeBlockFactory : RuntimeBlockFactory
    {
        private MovingAverageRuntimeBlockFactory() : base(MovingAverageBlock.Type) { }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new MovingAverageRuntimeBlock(owner, notifyInitialized, ManufacturedType, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }

        /// <summary>
        /// This shared object is the only way to get the factory, because its constructor is
        /// private.
        /// </summary>
        public static MovingAverageRuntimeBlockFactory Instance = new MovingAverageRuntimeBlockFactory();
    }
}
