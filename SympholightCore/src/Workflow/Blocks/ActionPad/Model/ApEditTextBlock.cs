/*
 * Builds the workflow block type "Text Input". It has two event inputs, Clear and Get, one string
 * output, a Visible input usable as a port or as a property, and an Is Visible output. Field
 * initializers create the descriptors in textual order. The static constructor then groups them,
 * adds attributes and stores the BlockType in Type. First access to Type, for example from the
 * factory, runs all of this once before the value is returned.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System.Diagnostics.CodeAnalysis;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    /// <summary>
    ///     Description of the Block-Type.
    /// </summary>
    internal static class ApEditTextBlock
    {
        #region --- DataTypes ---

        /// <summary>
        ///     Type implementation.
        /// </summary>
        public readonly static IBlockType Type;

        #endregion --- DataTypes ---

        #region --- Ports ---
        #region --- Block Out-Ports ---

        /// <summary>
        ///     Description of TextOut.
        /// </summary>
        public static readonly StringPortDescriptor TextOut = new StringPortDescriptor(
            "TextOut",
            "Text Out",
         PortDirection.Out,
         AllowedPortModes.Both,
         null, 1, 1);

        #endregion --- Block Out-Ports ---

        #region --- Block In-Ports ---

        /// <summary>
        ///     Description of Clear.
        /// </summary>
        public static EventInPortDescriptor Clear = new EventInPortDescriptor(
            "Clear",
            "Clear");

        /// <summary>
        ///     Description of Get.
        /// </summary>
        public static EventInPortDescriptor Get = new EventInPortDescriptor(
             "Get",
             "Get");

        #endregion --- Block In-Ports ---
        #endregion --- Ports ---

        #region --- Block Properties ---
        #endregion --- Block Properties ---

        #region --- InterchangeableInputs ---

        /// <summary>
        /// Description of the combined "VisibleIn"-Port/Property-InterchangeableInput.
        /// </summary>
        public static readonly InterchangeableInputDescriptor VisibleIn = new InterchangeableInputDescriptor(
            new BoolPortDescriptor(
                "VisibleIn",
                "Visible",
                PortDirection.In,
                AllowedPortModes.Both,
                null, 1, 1),
            new BoolBlockPropertyDescriptor(
                "VisibleIn",
                "Visible",
                true,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable),
            InterchangeableInputType.Port);

        /// <summary>
        ///     Description of IsVisibleOut.
        /// </summary>
        public static readonly BoolPortDescriptor IsVisibleOut = new BoolPortDescriptor(
            "IsVisibleOut",
            "Is Visible",
            PortDirection.Out);

        #endregion --- InterchangeableInputs ---

        #region --- Initializing ---

        /// <summary>
        ///     Assembles the Type.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2111:PointersShouldNotBeVisible", Justification = "No security issue")]
        static ApEditTextBlock()
        {
            //-----------------------------------------------------------
            // Merging

            var portDescriptors = new IPortDescriptor[]{
                Clear,
                Get,
                TextOut,
                IsVisibleOut,
                };

            // Only the interchangeable input carries the Visible setting. Its port and its
            // property share the key "VisibleIn", and the property defaults to true. The port is
            // not in portDescriptors, so this array is its only route into the type.
            var interchanges = new[]
            {
                VisibleIn,
            };

            // The array is empty but not null. The block has no standalone properties, so its only
            // design-time setting is the property half of VisibleIn.
            var properties = new BlockPropertyDescriptor[]
            {
            };

            // Both event inputs get the unqueued attribute. The static constructor runs once, so
            // each shared descriptor receives the attribute a single time.
            Clear.AddAttributes(new PortInputValuesUnqueuedAttribute());
            Get.AddAttributes(new PortInputValuesUnqueuedAttribute());
            // VisibleIn is wrapped in an interchangeable input, so its bool port is reached
            // through PortDescriptor. The attribute is then set on the same port instance that
            // interchanges hands to BlockType.
            VisibleIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

            // Only the two outputs get the resume-after-pause attribute with ScheduleBlock.
            // TextOut gets no unqueued attribute here, so the attribute sets on inputs and outputs
            // differ.
            TextOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
            IsVisibleOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));

            //-----------------------------------------------------------
            // Creating type
            Type = new BlockType(
             "ApEditTextBlock",
                "Text Input",
                true,
                portDescriptors,
                properties,
                interchanges);
        }

        #endregion --- Initializing ---
    }
}
