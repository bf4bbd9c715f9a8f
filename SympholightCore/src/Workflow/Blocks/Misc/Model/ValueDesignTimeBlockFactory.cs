/*
 * A singleton factory that places the Value block in the designer's block hierarchy and creates
 * ValueDesignTimeBlock instances for it.
 */
using SympholightCore.Workflow.Model;
namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class ValueDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private static readonly HierarchyElement _hierarchyElement =  new HierarchyElement
                ("Data", "Value", 30, 2, string.Empty, 
                 "Use this block to add a value to your workflow, e.g. you want to trigger a scene of a DALI Group.\r\n The Value Block can be configured to be triggered manually.",
                 true, true, false);
        /// <summary>
        /// Shared instance, created once; the constructor is private.
        /// </summary>
        public static ValueDesignTimeBlockFactory Instance = new ValueDesignTimeBlockFactory();
        
        private ValueDesignTimeBlockFactory()
            : base(ValueBlock.Type, _hierarchyElement)
        {
        }

        public override bool CreatesInstanceBasedBlocks
        {
            // Value blocks are not instance-based blocks.
            get { return false; }
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance)
        {
            // The block picks its own type and initial ports in its constructor.
            return new ValueDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

    }
}
