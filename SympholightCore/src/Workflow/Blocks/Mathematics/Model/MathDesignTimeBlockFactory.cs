/*
 * Factory that places the formula block in the "Math" group of the block hierarchy and creates
 * MathDesignTimeBlock instances. The factory itself cannot be built from outside, so Instance is
 * its only object.
 */
namespace SympholightCore.Workflow.Blocks.Mathematics.Model
{
    using System;
    using SympholightCore.Workflow.Model;

    internal sealed class MathDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Hierarchy entry with the group, display name, two numeric settings and the help text
        /// shown to users.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement =
            new HierarchyElement("Math", "Math Formula", 40, 2, string.Empty, "Use this block for advanced mathematical functionalities, e.g. combine arithmetic calculations.");

        public static MathDesignTimeBlockFactory Instance = new MathDesignTimeBlockFactory();

        /// <summary>
        /// Private, so Instance is the only way to get this factory.
        /// </summary>
        private MathDesignTimeBlockFactory()
            : base(MathBlock.Type, _hierarchyElement)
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
        /// targetId is ignored; the block is built from position, tab, id and schedule data only.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance)
        {
            return new MathDesignTimeBlock(owner, posX, posY, tabView, blockId, mode, scheduleInstance);
        }
    }
}
