using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    //! @cond Doxygen_Suppress
    internal sealed class TemplateInputDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Places the input block under "Templates" &gt; "Input" with a description. This block is
        /// included in the HTML reference help pages.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new(
            "Templates",            // name of the top-level category in the Workflow Editor "Blocks" view (where all blocks are categorized)
            "Input",                // name of the category containing the template block in the Workflow Editor "Blocks" view (simply enter "Template" to make avoid unnecessary hierarchy levels)
            0,                      // category sort order ("0" - this is category 0; put non-hierarchical blocks into category "0"!)
            1,                      // block sort order
            "",                     // block display category ("Template" will make the template block appear in the "Template" element of the Workflow Editor "Blocks" view)
            "This Block represents an input Port of a template block", // block description
            true,                  // indicates whether this block should be initially expanded when the application starts
            false,                   // indicates whether this block is not user-instantiable and will not be shown in the blocks view
			true);                  // indicates whether this block will be shown in the Workflow Editor's HTML reference help pages

        /// <summary>
        /// Private so that Instance stays the only factory for TemplateInputBlock.Type.
        /// </summary>
        private TemplateInputDesignTimeBlockFactory()
            : base(TemplateInputBlock.Type, _hierarchyElement)
        {
        }

        /// <summary>
        /// This is the single shared factory for template input blocks.
        /// </summary>
        public static TemplateInputDesignTimeBlockFactory Instance = new();

        /// <summary>
        /// Input blocks are not instance-based.
        /// </summary>
        public override bool CreatesInstanceBasedBlocks { get { return false; } }
        
        /// <summary>
        /// targetId is not used when building an input block.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY,
            Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new TemplateInputDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
    //! @endcond
}
