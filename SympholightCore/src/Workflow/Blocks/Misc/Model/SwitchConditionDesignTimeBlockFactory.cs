/*
 * Gives the base factory the state-condition block type and its hierarchy entry under "Condition",
 * through one shared instance built by the private constructor. Each creation call returns a new
 * SwitchConditionDesignTimeBlock at the given position, tab and schedule, and the targetId
 * argument is not used.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class SwitchConditionDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Condition", "State Condition", 50, 8, string.Empty, "Use this block if you would like to switch between two different scenarios depending on one single value, e.g. change the text of a button if another button has been pressed.", true, true, false);
        /// <summary>
        /// Instance is the only object the private constructor produces.
        /// </summary>
        public static SwitchConditionDesignTimeBlockFactory Instance = new SwitchConditionDesignTimeBlockFactory();
        
        private SwitchConditionDesignTimeBlockFactory()
            : base(SwitchConditionBlock.Type, _hierarchyElement)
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
        /// Builds a fresh block on every call and passes the schedule mode and schedule instance
        /// through unchanged.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new SwitchConditionDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
