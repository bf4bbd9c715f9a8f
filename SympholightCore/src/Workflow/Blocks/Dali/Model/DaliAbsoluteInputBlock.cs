/*
 * Builds the block type for the DALI absolute input block once, in the static constructor. It
 * reuses six output port descriptors and three property descriptors that DaliGenericInputBlock
 * defines, so those ports and properties are shared with the generic input block. The resulting
 * Type is what the design-time block and its factory hand to their base classes.
 */
using SympholightCore.Workflow.Model;
using System;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    internal static class DaliAbsoluteInputBlock
    {
        /// <summary>
        /// Assigned only by the static constructor, so it is set before any code can read it.
        /// </summary>
        internal static readonly IBlockType Type;

        static DaliAbsoluteInputBlock()
        {
            PortDescriptor[] ports = new PortDescriptor[]
            {
                DaliGenericInputBlock.EventValueOut,
                DaliGenericInputBlock.ValueOut,
                DaliGenericInputBlock.ValueMinOut,
                DaliGenericInputBlock.ValueMaxOut,
                DaliGenericInputBlock.ResolutionOut,
                DaliGenericInputBlock.NewValueEventOut
            };

            BlockPropertyDescriptor[] properties = new BlockPropertyDescriptor[]
            {
                DaliGenericInputBlock.IsValueOutInPercent,
                DaliGenericInputBlock.DoValueEventOnlyOnChanges,
                DaliGenericInputBlock.IsShowEventValue,
            };

            // Left empty, so this block type declares no interchangeable inputs.
            InterchangeableInputDescriptor[] interchangeableIdentifiers = new InterchangeableInputDescriptor[]
            {
            };

            Type = new BlockType(
                "DaliAbsoluteInput",
                "DALI Absolute Input",
                false,
                false,
                ports,
                properties,
                interchangeableIdentifiers);
        }
    }
}
