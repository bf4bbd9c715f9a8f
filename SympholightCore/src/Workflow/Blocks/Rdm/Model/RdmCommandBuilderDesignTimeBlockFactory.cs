/*
 * Registers the RDM command builder block with the workflow designer. The base factory receives
 * the block type and a fixed hierarchy entry. Each designer request produces a new design-time
 * block, and every such block shares the template library manager passed in at construction.
 */
using Torverex.Contracts.Internal.RdmCommand;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Rdm.Model
{
    internal sealed class RdmCommandBuilderDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private readonly IRdmCommandTemplateLibraryManager _templateLibraryManager;

        public RdmCommandBuilderDesignTimeBlockFactory(IRdmCommandTemplateLibraryManager templateLibraryManager)
            : base(RdmCommandBuilderBlock.Type, _hierarchyElement)
        {
            _templateLibraryManager = templateLibraryManager;
        }

        public override bool CreatesInstanceBasedBlocks => false;

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX,
            double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes mode, System.Guid scheduleInstance)
        {
            return new RdmCommandBuilderDesignTimeBlock(owner, posX, posY, tabView, blockId, mode, scheduleInstance, _templateLibraryManager);
        }

        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("RDM", "Build RDM Command", 95, 0,
            string.Empty, "Use this block to build simple RDM commands that can be send to RDM devices using the RDM sender block or scripting.",
            true, true, false);
    }
}
