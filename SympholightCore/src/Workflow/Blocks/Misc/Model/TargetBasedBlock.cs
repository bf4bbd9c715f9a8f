using System;
using Torverex.Base.Data;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using static SympholightCore.Workflow.Model.WorkflowPropertyAccess;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Defines various static definitions for target based blocks (<see cref="TargetBasedDesignTimeBlock"/>).
    /// </summary>
    internal static class TargetBasedBlock
    {
        // IMPORTANT: Do not modify the Name of the block type or port descriptors, since it will break existing projects.

        /// <summary>
        /// The block property holding the target id used to look up the hardware object at runtime. Design-time only.
        /// </summary>
        public static readonly StringDescriptionPairBlockPropertyDescriptor TargetId;

        /// <summary>
        /// Sets up the target property shared by all target-based blocks.
        /// </summary>
        static TargetBasedBlock()
        {
            // "<not set>" is the value shown until a target is chosen. The empty data-type array
            // means the property exposes no data type to the workflow.
            TargetId = new StringDescriptionPairBlockPropertyDescriptor("TargetId", "Target", new StringDescriptionPair("<not set>"),
                DesignTimeOnly, "The object this block is bound to.",
                TargetBasedDesignTimeBlock.TargetIdCategoryText, Array.Empty<IBlockDataType>());
            // The target id is left out of the block's own property serialization, so it is not
            // stored as a normal property value.
            TargetId.AddAttributes(new BlockPropertyPropertyNotSerializableAttribute());
        }
    }
}
