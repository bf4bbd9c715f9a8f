/*
 * Builds the workflow block type "Image". Its inputs are an image string and a Visible flag, both
 * interchangeable inputs that can be wired as ports or set as properties with defaults of "" and
 * true. Its outputs are an image string port and an Is Visible port. Static field initializers
 * create the descriptors. The static constructor then adds attributes and builds Type, which C#
 * completes before Type is first read.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    /// <summary>
    /// A static class, so every Image block shares these descriptor instances and any attributes
    /// added to them.
    /// </summary>
    internal static class ApImageBlock
    {
        #region --- DataTypes ---

        /// <summary>
        /// Type is readonly and set only in the static constructor, after all the descriptor fields
        /// above are initialized.
        /// </summary>
        public static readonly IBlockType Type;

        #endregion --- DataTypes ---

        #region --- InterchangeableInputs ---

        /// <summary>
        /// Description of the combined "ImageIn"-Port/Property-InterchangeableInput.
        /// </summary>
        public static readonly InterchangeableInputDescriptor ImageIn = new InterchangeableInputDescriptor(
            new StringPortDescriptor(
                "ImageIn",
                "Image In",
                PortDirection.In,
                AllowedPortModes.Both,
                null, 1, 1),
            new StringBlockPropertyDescriptor(
                "ImageIn",
                "Image In",
                "",
                WorkflowPropertyAccess.DesignTimeRuntimeReadable),
            InterchangeableInputType.Port);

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
                defaultValue: true,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable),
            InterchangeableInputType.Port);

        /// <summary>
        ///     Description of IsVisibleOut.
        /// </summary>
        public static readonly BoolPortDescriptor IsVisibleOut = new BoolPortDescriptor(
           "IsVisibleOut",
           "Is Visible",
           PortDirection.Out);

        /// <summary>
        ///     Description of ImageOut.
        /// </summary>
        public static readonly StringPortDescriptor ImageOut = new StringPortDescriptor(
            "ImageOut",
            "Image Out",
            PortDirection.Out,
            AllowedPortModes.Both,
            null, 1, 1);

        #endregion --- InterchangeableInputs ---

        #region --- Initializing ---

        /// <summary>
        ///     Assembles the Type.
        /// </summary>
        static ApImageBlock()
        {
            //-----------------------------------------------------------
            // Merging

            var portDescriptors = new IPortDescriptor[] {
                ImageOut,
                IsVisibleOut,
                };

            // The array is empty but not null. The image and visibility settings reach the type
            // only as the property halves of the interchangeable inputs.
            var properties = new BlockPropertyDescriptor[]
            {
            };

            // Both inputs enter the type only through this array. Neither port is listed in
            // portDescriptors, which holds just the two outputs.
            var interchanges = new[]
            {
              ImageIn,
                VisibleIn,
            };

            // The input ports sit inside interchangeable inputs, so they are reached through
            // PortDescriptor. The attribute is added once to the shared instance that BlockType
            // receives.
            ImageIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
            VisibleIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

            // Only the two outputs get the resume-after-pause attribute with ScheduleBlock. The
            // attributes are added before the BlockType is created, so the type sees them from the
            // start.
            ImageOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
            IsVisibleOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));

            //-----------------------------------------------------------
            // Creating type
            Type = new BlockType(
                "ApImageBlock",
                "Image",
                true,
                portDescriptors,
                properties,
                interchanges);
        }

        #endregion --- Initializing ---
    }
}
