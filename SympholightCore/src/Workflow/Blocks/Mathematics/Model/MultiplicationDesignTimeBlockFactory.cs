/*
 * Factory that places the multiplication block in the "Math" group of the block hierarchy and
 * creates MultiplicationDesignTimeBlock instances. It does not create instance-based blocks.
 */
namespace SympholightCore.Workflow.Blocks.Mathematics.Model
{
    using System;
    using SympholightCore.Workflow.Model;

    internal class MultiplicationDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Hierarchy entry holding the group, name, two numeric settings and the help text for two
        /// or more factors.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement =
            new HierarchyElement("Math", "Multiplication", 40, 8, string.Empty, "Use this block to multiply two or more values.");

        /// <summary>
        /// A shared instance is kept, although the public constructor also allows others to be
        /// created.
        /// </summary>
        public static MultiplicationDesignTimeBlockFactory Instance = new MultiplicationDesignTimeBlockFactory();
        public MultiplicationDesignTimeBlockFactory() : base(MultiplicationBlock.Type, _hierarchyElement)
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
        /// targetId is not used; only position, tab, id and schedule data reach the block.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance)
        {
            return new MultiplicationDesignTimeBlock(owner, posX, posY, tabView, blockId, mode, scheduleInstance);
        }
    }
}
