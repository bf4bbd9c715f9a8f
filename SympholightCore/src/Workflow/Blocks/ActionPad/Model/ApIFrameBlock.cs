/*
 * Builds the workflow block type "Inline Frame". Its inputs, a URL string and a Visible flag, are
 * both interchangeable inputs that can be wired as ports or set as properties. Its outputs are a
 * URL string port and an Is Visible port. The static field initializers create the descriptors,
 * and the static constructor attaches attributes and then builds Type. C# guarantees this
 * completes before Type is first read.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    /// <summary>
    /// A static class, so the descriptors and Type exist once per application domain and are shared
    /// by every Inline Frame block.
    /// </summary>
    internal static class ApIFrameBlock
    {
        #region --- DataTypes ---

        /// <summary>
        /// Type is readonly, so it can be set only in the static constructor below. That is where
        /// the BlockType is built.
        /// </summary>
        public static readonly IBlockType Type;

        #endregion --- DataTypes ---

        #region --- InterchangeableInputs ---

        /// <summary>
        /// Description of the combined "UrlIn"-Port/Property-InterchangeableInput.
        /// </summary>
        public static readonly InterchangeableInputDescriptor UrlIn = new InterchangeableInputDescriptor(
            new StringPortDescriptor(
           "UrlIn",
           "Url In",
           PortDirection.In,
           AllowedPortModes.Both,
           null, 1, 1),
            new StringBlockPropertyDescriptor(
           "UrlIn",
           "Url In",
                "",
           WorkflowPropertyAccess.DesignTimeRuntimeReadable),
            InterchangeableInputType.Port);

        /// <summary>
        ///     Description of UrlOut.
        /// </summary>
        public static readonly StringPortDescriptor UrlOut = new StringPortDescriptor(
            "UrlOut",
            "Url Out",
            PortDirection.Out,
            AllowedPortModes.Both,
            null, 1, 1);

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
        static ApIFrameBlock()
        {
            //-----------------------------------------------------------
            // Merging

            var portDescriptors = new IPortDescriptor[]{
                UrlOut,
                IsVisibleOut,
                };

            // Both inputs enter the type through this array, not through portDescriptors. There is
            // no property array; BlockType receives null for properties. The URL and visibility
            // settings therefore exist only as the property halves of these inputs, with defaults
            // of "" and true.
            var interchanges = new[]
            {
              UrlIn,
                VisibleIn,
            };

            // Each input port is reached through PortDescriptor because it is wrapped in an
            // interchangeable input. The attribute lands on the same instance handed to BlockType
            // below.
            UrlIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
            VisibleIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

            // Only the two outputs get the resume-after-pause attribute with ScheduleBlock. Adding
            // it before the BlockType is built means the type sees it from the start.
            UrlOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
            IsVisibleOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));

            //-----------------------------------------------------------
            // Creating type
            Type = new BlockType(
                "ApIFrameBlock",
                "Inline Frame",
                true,
                portDescriptors,
                null,
                interchanges);
        }

        #endregion --- Initializing ---
    }
}
