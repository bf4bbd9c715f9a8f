/*
 * Singleton factory that registers the Set Property block under Object and creates its design-time
 * blocks. The hierarchy element carries the block's name and help text. CreateDesignTimeBlock
 * ignores targetId because the factory does not create instance-based blocks, and the object to
 * change is chosen later through the block's Object property.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ContentModel.Model
{
    internal sealed class SetObjectPropertyDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Object", "Set Property", 120, 1, "",
            " Use this block if you want to change the value of an object property.\r\n An object can for example be an opacity value of an effect or the master fader.", true, true, false);

        /// <summary>
        /// The single shared instance; the private constructor keeps other code from creating more.
        /// </summary>
        public static SetObjectPropertyDesignTimeBlockFactory Instance = new SetObjectPropertyDesignTimeBlockFactory();

        private SetObjectPropertyDesignTimeBlockFactory()
            : base(SetObjectPropertyBlock.Type, _hierarchyElement)
        {
        }

        public override bool CreatesInstanceBasedBlocks
        {
            get
            {
                return false;
            }
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new SetObjectPropertyDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
