using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    //! @cond Doxygen_Suppress
    internal sealed class TemplateDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Places the template block under "Templates" &gt; "User Defined Templates". The hidden
        /// flag is false and the initially-expanded flag is true. This block is left out of the
        /// HTML reference help pages.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new(
            "Templates",            // name of the top-level category in the Workflow Editor "Blocks" view (where all blocks are categorized)
            "User Defined Templates", // name of the category containing the template block in the Workflow Editor "Blocks" view (simply enter "Template" to make avoid unnecessary hierarchy levels)
            0,                      // category sort order ("0" - this is category 0; put non-hierarchical blocks into category "0"!)
            1,                      // block sort order
            "Template",             // block display category ("Template" will make the template block appear in the "Template" element of the Workflow Editor "Blocks" view)
            "",                     // block description
            false,                  // indicates whether this block is not user-instantiable and will not be shown in the blocks view
            true,                   // indicates whether this block should be initially expanded when the application starts
            false);                 // indicates whether this block will be shown in the Workflow Editor's HTML reference help pages

        /// <summary>
        /// Private so that Instance stays the only factory for TemplateBlock.Type.
        /// </summary>
        private TemplateDesignTimeBlockFactory()
            : base(TemplateBlock.Type, _hierarchyElement)
        {
        }

        /// <summary>
        /// This is the single shared factory. It is built once, when the class is first used.
        /// </summary>
        public static TemplateDesignTimeBlockFactory Instance = new();

        /// <summary>
        /// Template blocks are instance-based, unlike the input and output blocks, whose factories
        /// return false.
        /// </summary>
        public override bool CreatesInstanceBasedBlocks { get { return true; } }
        
        /// <summary>
        /// targetId is not used. Every template block is built from the owner, position, tab and
        /// schedule data alone.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY,
            Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new TemplateDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
    //! @endcond
}
