/*
 * Defines the Project Initialized trigger block. Its type has one outgoing event port and no
 * properties or inputs. The design-time block only hands that type, with a fixed 80d argument, to
 * the base block. A singleton factory with a private constructor creates these blocks and ignores
 * targetId, because they are not tied to target instances.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal class ShowInitializedBlock
    {
        public static readonly IBlockType Type;
        public static readonly EventOutPortDescriptor ShowInitialized;

        static ShowInitializedBlock()
        {
            // This is the only port of the block; there is no input to trigger it.
            ShowInitialized = new EventOutPortDescriptor("ShowInitialized", "Initialized", null);

            IPortDescriptor[] portEntries = { ShowInitialized };

            Type = new BlockType("ShowInitializedBlock", "Project Initialized", false, portEntries);
        }
    }

    internal sealed class ShowInitializedDesignTimeBlock : DesignTimeBlock
    {
        public ShowInitializedDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) : base(owner, ShowInitializedBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
        }
    }

    internal sealed class ShowInitializedDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Trigger", "Project Initialized", 10, 2, string.Empty, "Use this block to execute actions as soon as the project file has been loaded, e.g. Use this trigger to start a sequence if the system is started.", true);
        public static ShowInitializedDesignTimeBlockFactory Instance = new ShowInitializedDesignTimeBlockFactory();

        private ShowInitializedDesignTimeBlockFactory() : base(ShowInitializedBlock.Type, _hierarchyElement)
        {
        }

        public override bool CreatesInstanceBasedBlocks => false;

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new ShowInitializedDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
