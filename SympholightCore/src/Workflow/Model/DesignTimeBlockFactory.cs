/*
 * Base for factories that each produce design-time blocks of one block type and expose the
 * hierarchy element they are shown under. Subclasses implement CreateDesignTimeBlock, which takes
 * the owning model, target id, canvas position, tab, block id and schedule settings.
 */
using System;
using Torverex.Contracts;
using Torverex.Contracts.Logging;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Model
{
    public abstract class DesignTimeBlockFactory
    {
        public abstract bool CreatesInstanceBasedBlocks { get; }

        protected DesignTimeBlockFactory(IBlockType manufacturedType,
            HierarchyElement visualHierarchy)
        {
            ManufacturedType = manufacturedType;
            VisualHierarchy = visualHierarchy;
        }

        public IBlockType ManufacturedType { get; }

        public HierarchyElement VisualHierarchy { get; }

        internal abstract IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner,
            string targetId, double posX, double posY, Guid tabView, Guid blockId,
            WorkflowScheduleModes mode, Guid scheduleInstance);

        /// <summary>
        /// Keeps only the text after the last " :: " and puts the layout name in front: layout
        /// "Main" with "Old :: Lamp" gives "Main :: Lamp". The Contains test handles input without
        /// a separator, where LastIndexOf gives -1 and index comes out as 3.
        /// </summary>
        protected static string CreateBlockTargetDisplayName(string layoutName, string blockTargetDisplayName)
        {
            const string suffix = " :: ";
            var suffixLength = suffix.Length;
            var index = blockTargetDisplayName.LastIndexOf(suffix, StringComparison.Ordinal) + suffixLength;
            var targetDisplayName = (index >= 0 && blockTargetDisplayName.Contains(suffix))
                ? blockTargetDisplayName.Substring(index)
                : blockTargetDisplayName;
            return layoutName + suffix + targetDisplayName;
        }
    }
}
