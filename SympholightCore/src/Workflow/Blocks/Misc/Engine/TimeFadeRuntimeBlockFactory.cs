/*
 * Builds a new time-fade runtime block for each block instance its owning workflow asks for.
 */
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    public sealed class TimeFadeRuntimeBlockFactory : RuntimeBlockFactory
    {
        public TimeFadeRuntimeBlockFactory() : base(TimeFadeBlock.Type)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, System.Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance)
        {
            // Passes the factory's manufactured type through; targetId keeps its null default.
            return new TimeFadeRuntimeBlock(owner, notifyInitialized, ManufacturedType, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance);
        }
    }
}
