/*
 * Builds the workflow block type "Color Wheel". The type has a color port and four Int64 channel
 * ports (red, green, blue, alpha) on each side, two bool block properties, a Visible input that
 * can be used as a port or as a property, and an Is Visible output. C# runs the static field
 * initializers in textual order first, so every descriptor exists before the static constructor
 * reads it. The constructor then groups the descriptors, adds attributes to those shared instances
 * and stores the finished BlockType in Type. C# runs a static constructor before any static member
 * is first read, so reading Type from the factory always returns a fully built type.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Diagnostics.CodeAnalysis;
using SympholightCore.Workflow.Model.Blocks;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    /// <summary>
    ///     Description of the Block-Type.
    /// </summary>
    internal static class ApColorPickerWheelBlock
    {
        #region --- DataTypes ---

        /// <summary>
        ///     Type implementation.
        /// </summary>
        public readonly static IBlockType Type;

        #endregion --- DataTypes ---

        #region --- Ports ---

        /// <summary>
        ///     Description of ColorIn.
        /// </summary>
        public static readonly DynamicPortDescriptor ColorIn = new DynamicPortDescriptor(
            "ColorIn",
            "Color In",
            PortDirection.In,
            AllowedPortModes.Both,
            null,
            ProPhotoColorBlockProperty.Type);

        /// <summary>
        ///     Description of ColorOut.
        /// </summary>
        public static readonly DynamicPortDescriptor ColorOut = new DynamicPortDescriptor(
            "ColorOut",
            "Color Out",
            PortDirection.Out,
            AllowedPortModes.Both,
        null,
            ProPhotoColorBlockProperty.Type);

        #endregion --- Ports ---

        #region --- Block Properties ---

        /// <summary>
        ///     Description of "OutPortFollowsOnlyUserInteraction"-Property.
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor OutPortFollowsOnlyUserInteraction = new BoolBlockPropertyDescriptor(
            "OutPortFollowsOnlyUserInteraction", // must be the same as used in the BoolBlockPropertyInterchangeableInput of the graphical representation
            "Changes from ActionPad only", // this is the displayed description below propertie's checkTool/textBox
            true,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "When set to true, the output value ports will only set by the ActionPad actions, not by Input port values.");

        /// <summary>
        /// Description of "ReactOnlyOnInValueChanges"-Property.
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor ReactOnlyOnInValueChanges = new BoolBlockPropertyDescriptor(
            "ReactOnlyOnInValueChanges", // must be the same as used in the BoolBlockPropertyInterchangeableInput of the graphical representation
            "React only on Value Changes", // this is the displayed description below propertie's checkTool/textBox
            true,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "When set to true, the input port value will only processed on changed value.");

        #endregion --- Block Properties ---

        #region --- Block In-Ports ---

        /// <summary>
        ///     Description of ChannelRIn.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "In", Justification = "Is necessary.")]
        [SuppressMessage("Globalization", "CA1307:Specify StringComparison", Justification = "Unsupported Overload")]
        public static readonly Int64PortDescriptor ChannelRIn = new Int64PortDescriptor(
           "ChannelRIn",
           "Red In",
           PortDirection.In,
           AllowedPortModes.Both,
           null,
           1, 1);

        /// <summary>
        ///     Description of ChannelGIn.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "In", Justification = "Is necessary.")]
        [SuppressMessage("Globalization", "CA1307:Specify StringComparison", Justification = "Unsupported Overload")]
        public static readonly Int64PortDescriptor ChannelGIn = new Int64PortDescriptor(
           "ChannelGIn",
           "Green In",
           PortDirection.In,
           AllowedPortModes.Both,
           null,
           1, 1);

        /// <summary>
        ///     Description of ChannelBIn.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "In", Justification = "Is necessary.")]
        [SuppressMessage("Globalization", "CA1307:Specify StringComparison", Justification = "Unsupported Overload")]
        public static readonly Int64PortDescriptor ChannelBIn = new Int64PortDescriptor(
           "ChannelBIn",
           "Blue In",
           PortDirection.In,
           AllowedPortModes.Both,
           null,
           1, 1);

        /// <summary>
        ///     Description of ChannelAIn.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "In", Justification = "Is necessary.")]
        [SuppressMessage("Globalization", "CA1307:Specify StringComparison", Justification = "Unsupported Overload")]
        public static readonly Int64PortDescriptor ChannelAIn = new Int64PortDescriptor(
           "ChannelAIn",
           "Alpha In",
           PortDirection.In,
           AllowedPortModes.Both,
           null,
           1, 1);

        #endregion --- Block In-Ports ---

        #region --- Block Out-Ports ---

        /// <summary>
        ///     Description of ChannelROut.
        /// </summary>
        public static readonly Int64PortDescriptor ChannelROut = new Int64PortDescriptor(
            nameof(ChannelROut),
           "Red Out",
           PortDirection.Out,
           AllowedPortModes.Both,
           null,
           1,
           1);

        /// <summary>
        ///     Description of ChannelGOut.
        /// </summary>
        public static readonly Int64PortDescriptor ChannelGOut = new Int64PortDescriptor(
            nameof(ChannelGOut),
           "Green Out",
           PortDirection.Out,
           AllowedPortModes.Both,
           null,
           1,
           1);

        /// <summary>
        ///     Description of ChannelBOut.
        /// </summary>
        public static readonly Int64PortDescriptor ChannelBOut = new Int64PortDescriptor(
            nameof(ChannelBOut),
           "Blue Out",
           PortDirection.Out,
           AllowedPortModes.Both,
           null,
           1,
           1);

        /// <summary>
        ///     Description of ChannelAOut.
        /// </summary>
        public static readonly Int64PortDescriptor ChannelAOut = new Int64PortDescriptor(
            nameof(ChannelAOut),
           "Alpha Out",
           PortDirection.Out,
           AllowedPortModes.Both,
           null,
           1,
           1);

        #endregion --- Block Out-Ports ---

        #region --- InterchangeableInputs ---

        /// <summary>
        /// Description of the combined "Visible"-Port/Property-InterchangeableInput.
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

        #endregion --- InterchangeableInputs ---

        #region --- Initializing ---

        /// <summary>
        ///     Assembles the Type.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2111:PointersShouldNotBeVisible", Justification = "No security issue")]
        static ApColorPickerWheelBlock()
        {
            //-----------------------------------------------------------
            // Merging

            var portDescriptors = new IPortDescriptor[]{
                ColorIn,
                ChannelRIn,
                ChannelGIn,
                ChannelBIn,
                ChannelAIn,
                ColorOut,
                ChannelROut,
                ChannelGOut,
                ChannelBOut,
                ChannelAOut,
                IsVisibleOut,
                };

            // The Visible port is not in portDescriptors. It reaches the type only through this
            // array, paired with a bool property of the same key "VisibleIn" whose default is
            // true. The block therefore has eleven plain ports plus this one interchangeable
            // input.
            var interchanges = new[]
            {
                VisibleIn,
            };

            // These are the only standalone block properties. Both default to true and are
            // readable at design time and at runtime. The Visible setting is not listed here
            // because it arrives as the property half of VisibleIn in interchanges.
            var properties = new BlockPropertyDescriptor[]
            {
                OutPortFollowsOnlyUserInteraction,
                ReactOnlyOnInValueChanges,
            };

            // The static constructor runs once per application domain, so each shared descriptor
            // gets exactly one instance of each attribute below. Every block of this type sees the
            // same attributes. The five input ports come first: the color port and the four
            // channels.
            ColorIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            ChannelRIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            ChannelGIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            ChannelBIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            ChannelAIn.AddAttributes(new PortInputValuesUnqueuedAttribute());

            // The same attribute also goes on all six output ports. After this step every one of
            // the eleven descriptors in portDescriptors carries it.
            ColorOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
            ChannelROut.AddAttributes(new PortInputValuesUnqueuedAttribute());
            ChannelGOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
            ChannelBOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
            ChannelAOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
            // IsVisibleOut is built with only a name, a label and a direction. Its other settings
            // come from BoolPortDescriptor's shorter constructor rather than the explicit values
            // the channel ports pass.
            IsVisibleOut.AddAttributes(new PortInputValuesUnqueuedAttribute());

            // Only the six outputs get the resume-after-pause attribute with ScheduleBlock; the
            // five inputs get none. The attributes are added before BlockType is constructed
            // below, so the constructor already finds them on the descriptor instances it
            // receives.
            ColorOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
            ChannelROut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
            ChannelGOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
            ChannelBOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
            ChannelAOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
            // IsVisibleOut is declared among the interchangeable inputs but is an ordinary output
            // port. It is handled here like the color and channel outputs.
            IsVisibleOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));

            //-----------------------------------------------------------
            // Creating type
            Type = new BlockType(
                "ApColorPickerWheelBlock",
                "Color Wheel",
                true,
                portDescriptors,
                properties,
                interchanges);
        }

        #endregion --- Initializing ---
    }
}
