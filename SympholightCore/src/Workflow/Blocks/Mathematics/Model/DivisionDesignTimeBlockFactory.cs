/*
 * Factory that places the division block in the "Math" group of the block hierarchy and creates
 * DivisionDesignTimeBlock instances for it. It does not create instance-based blocks.
 */
namespace SympholightCore.Workflow.Blocks.Mathematics.Model
{
    using System;
    using SympholightCore.Workflow.Model;

    internal class DivisionDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Hierarchy entry shared by every instance of this factory, holding the group, name, two
        /// numeric settings and the help text.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement =
            new HierarchyElement("Math", "Division", 40, 10, string.Empty, "Use this block to divide two values.");

        /// <summary>
        /// A shared instance is kept, although the public constructor also allows others to be
        /// created.
        /// </summary>
        public static DivisionDesignTimeBlockFactory Instance = new DivisionDesignTimeBlockFactory();

        public DivisionDesignTimeBlockFactory() : base(DivisionBlock.Type, _hierarchyElement)
		{
		}

        public override bool CreatesInstanceBasedBlocks
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// targetId is not used; the block is built from position, tab, id and schedule data only.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance)
        {
            return new DivisionDesignTimeBlock(owner, posX, posY, tabView, blockId, mode, scheduleInstance);
        }
    }
}
