/*
 * Declares, once per process, the ports, block properties and interchangeable inputs of a
 * toggle-button workflow block, and combines them into the shared IBlockType held in Type. Static
 * field initializers create each descriptor. The static constructor then tags several of them with
 * attributes and builds Type. Any first access to the class therefore completes every descriptor
 * before Type can be read.
 */
using System;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    internal static class ApToggleButtonBlock
    {
        /// <summary>
        /// Assigned only in the static constructor, after the descriptor fields below exist. If it
        /// were given an initializer here instead, that initializer would run before theirs in
        /// textual order and see null descriptors.
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// Each of the three text inputs pairs a string port with a block property that uses the
        /// same key and label. The property defaults to an empty string, and
        /// InterchangeableInputType.Port is passed for each.
        /// </summary>
        public static readonly InterchangeableInputDescriptor ButtonText = new InterchangeableInputDescriptor(new StringPortDescriptor("ButtonText", "Text"), new StringBlockPropertyDescriptor("ButtonText", "Text", string.Empty), InterchangeableInputType.Port);
        public static readonly InterchangeableInputDescriptor ActiveButtonText = new InterchangeableInputDescriptor(new StringPortDescriptor("ActiveButtonText", "Is Pressed Text"), new StringBlockPropertyDescriptor("ActiveButtonText", "Is Pressed Text", string.Empty), InterchangeableInputType.Port);
        public static readonly InterchangeableInputDescriptor ToolTipText = new InterchangeableInputDescriptor(new StringPortDescriptor("ToolTipText", "Tool Tip"), new StringBlockPropertyDescriptor("ToolTipText", "Tool Tip", string.Empty), InterchangeableInputType.Port);
        /// <summary>
        /// These two event outputs, like the two Bool outputs below, are plain ports listed in the
        /// ports array rather than among the interchangeable inputs.
        /// </summary>
        public static readonly EventOutPortDescriptor ToggleOffAction = new EventOutPortDescriptor("ToggleOffAction", "Toggle Off");
        public static readonly EventOutPortDescriptor ToggleOnAction = new EventOutPortDescriptor("ToggleOnAction", "Toggle On");
        /// <summary>
        /// Press and Visible each pair a Bool port with a Bool property defaulting to true, and
        /// each is declared alongside a Bool Out port.
        /// </summary>
        public static readonly InterchangeableInputDescriptor PressIn = new InterchangeableInputDescriptor(new BoolPortDescriptor("PressIn", "Press"), new BoolBlockPropertyDescriptor("PressIn", "Press", true), InterchangeableInputType.Port);
        public static readonly BoolPortDescriptor IsPressedOut = new BoolPortDescriptor("IsPressedOut", "Is Pressed", PortDirection.Out);
        public static readonly InterchangeableInputDescriptor VisibleIn = new InterchangeableInputDescriptor(new BoolPortDescriptor("VisibleIn", "Visible"), new BoolBlockPropertyDescriptor("VisibleIn", "Visible", true), InterchangeableInputType.Port);
        public static readonly BoolPortDescriptor IsVisibleOut = new BoolPortDescriptor("IsVisibleOut", "Is Visible", PortDirection.Out);
        /// <summary>
        /// Both flags default to true and use DesignTimeRuntimeReadable access. They go into the
        /// properties array, not into the ports.
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor OutPortFollowsOnlyUserInteraction = new BoolBlockPropertyDescriptor("OutPortFollowsOnlyUserInteraction", "Changes from ActionPad only", true, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "When set to true the output value ports will only set by the ActionPad actions, not by Input port values.");
        public static readonly BoolBlockPropertyDescriptor ReactOnlyOnInValueChanges = new BoolBlockPropertyDescriptor("ReactOnlyOnInValueChanges", "React only on Value Changes", true, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "When set to true, the input port value will only processed on changed value.");

        static ApToggleButtonBlock()
        {
            // Only outputs go here. The five inputs reach the block type through the
            // interchangeables array, which carries both their port and property descriptors.
            IPortDescriptor[] ports =
            {
                IsPressedOut,
                ToggleOnAction,
                ToggleOffAction,
                IsVisibleOut
            };

            BlockPropertyDescriptor[] properties =
            {
                OutPortFollowsOnlyUserInteraction,
                ReactOnlyOnInValueChanges
            };


            InterchangeableInputDescriptor[] interchangeables =
            {
                PressIn,
                ButtonText,
                ActiveButtonText,
                ToolTipText,
                VisibleIn
            };

            // The same attribute goes on the port side of all five interchangeable inputs, while
            // their property descriptors receive nothing.
            PressIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
            ButtonText.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
            ActiveButtonText.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
            ToolTipText.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
            VisibleIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
            // Only the two Bool outputs get ScheduleBlock as their resume-after-pause behavior.
            // ToggleOnAction and ToggleOffAction are left without it.
            IsVisibleOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
            IsPressedOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
            // Built after every AddAttributes call, so the descriptors already carry their
            // attributes when they are handed to BlockType.
            Type = new BlockType("ApToggleButtonBlock", "Toggle Button", true, ports, properties,
                interchangeables);
        }
    }
}
