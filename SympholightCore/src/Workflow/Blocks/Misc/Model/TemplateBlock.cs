using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using static SympholightCore.Workflow.Model.WorkflowPropertyAccess;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Defines the template block type.
    /// </summary>
    public static class TemplateBlock
    {
        // IMPORTANT: Do not modify the Name of the block type or property descriptors, since it will break existing projects.

        /// <summary>
        /// The only TemplateBlock <see cref="IBlockType"/> which can ever exist.
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// A value indicating if this instance has local changes compared to its template.
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor InstanceHasLocalChangesProperty;

        /// <summary>
        /// Builds the property list before the type, since the type takes the finished list.
        /// </summary>
        static TemplateBlock()
        {
            // Defaults to false, so a freshly created instance counts as matching its template
            // until it is changed.
            InstanceHasLocalChangesProperty = new BoolBlockPropertyDescriptor("InstanceHasLocalChanges", "Has local changes", false, DesignTimeOnly, "True, if this template instance has local modifications and is different from the template it was created from.", null, Array.Empty<IBlockDataType>());
            // Hidden from the property grid so it cannot be edited by hand; it only reports state.
            InstanceHasLocalChangesProperty.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));

            var properties = new List<BlockPropertyDescriptor>
            {
                InstanceHasLocalChangesProperty
            };

            // "Template" is the stored type name, so changing it breaks existing projects. Unlike
            // the system status block, this type passes true for the third flag and has properties
            // but no ports.
            Type = new BlockType("Template", "Template", true, null, properties, null);
        }
    }
}
