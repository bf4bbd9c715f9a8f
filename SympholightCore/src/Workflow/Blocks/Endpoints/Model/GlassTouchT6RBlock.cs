/*
 * Defines the Glass Touch T6R block type: the six-button Glass Touch port set, extended with jog
 * outputs and a Play/Pause button. The static constructor first creates the public jog and
 * Play/Pause descriptors and then sets attributes on several of them. Next it assembles the port
 * and property lists in a fixed order and builds Type from them last. Per-button ports come from
 * the shared GlassTouchBlock helpers with null custom names. The model-specific descriptors are
 * public fields, so other code can refer to the same instances that Type contains.
 */
using System.Collections.Generic;
using System.Linq;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Endpoints.Model
{
    public static class GlassTouchT6RBlock
    {
        #region Constants
        private const int NumberOfButtons = 6;

        #endregion

        /// <summary>
        /// Only set at the end of the static constructor, after every descriptor it includes has
        /// been created and given its attributes.
        /// </summary>
        public static readonly IBlockType Type;

        public static readonly DoublePortDescriptor PortJogPosition;

        public static readonly DoublePortDescriptor PortJogIncrementAbsolute;

        public static readonly DoublePortDescriptor PortJogIncrementRelative;

        public static readonly DoublePortDescriptor PortJogIncrementAbsoluteOffset;

        public static readonly EventOutPortDescriptor PortJogPush;

        public static readonly BoolPortDescriptor ButtonPlayPauseIsPressed;

        public static readonly EventOutPortDescriptor ButtonPlayPauseShortPush;

        public static readonly EventOutPortDescriptor ButtonPlayPauseLongPushStart;

        public static readonly EventOutPortDescriptor ButtonPlayPauseLongPushStop;

        public static readonly EventOutPortDescriptor ButtonPlayPauseDoublePress;

        public static readonly EventOutPortDescriptor ButtonPlayPauseToggleOn;

        public static readonly EventOutPortDescriptor ButtonPlayPauseToggleOff;

        public static readonly BoolBlockPropertyDescriptor ButtonPlayPauseIsToggleButton;

        public static readonly BoolBlockPropertyDescriptor PropertyEnableJogIncrementOffset;

        public static readonly DoubleBlockPropertyDescriptor PropertyJogIncrementMinValue;

        public static readonly DoubleBlockPropertyDescriptor PropertyJogIncrementMaxValue;

        static GlassTouchT6RBlock()
        {
            // The three jog outputs share one shape: a double output port, Active mode, no group
            // name and the same trailing 1, 1 arguments.
            PortJogPosition = new DoublePortDescriptor("JogPosition", "Jog Position",
                SympholightCore.Workflow.Model.PortDirection.Out, SympholightCore.Workflow.Model.AllowedPortModes.Active,
                null,
                1, 1);

            PortJogIncrementAbsolute = new DoublePortDescriptor("JogIncrementAbsolute", "Jog Increment Abs",
                SympholightCore.Workflow.Model.PortDirection.Out, SympholightCore.Workflow.Model.AllowedPortModes.Active,
                null,
                1, 1);

            PortJogIncrementRelative = new DoublePortDescriptor("JogIncrementRelative", "Jog Increment Rel",
                SympholightCore.Workflow.Model.PortDirection.Out, SympholightCore.Workflow.Model.AllowedPortModes.Active,
                null,
                1, 1);

            // The only input among the jog descriptors. It is not part of the fixed port list
            // built below, and the Enable Increment Offset property's description speaks of
            // creating such a port.
            PortJogIncrementAbsoluteOffset = new DoublePortDescriptor("PortJogIncrementAbsoluteOffset", "Increment Offset",
                SympholightCore.Workflow.Model.PortDirection.In, SympholightCore.Workflow.Model.AllowedPortModes.Active,
                null,
                1, 1);

            // The jog push event has no group name, unlike the Play/Pause ports, which are all
            // grouped under "Button Play/Pause".
            PortJogPush = new EventOutPortDescriptor("JogPush", "Jog Push",
                null);

            ButtonPlayPauseIsPressed = new BoolPortDescriptor("ButtonPlayPauseIsPressed", "Play/Pause Is Pressed",
                SympholightCore.Workflow.Model.PortDirection.Out, SympholightCore.Workflow.Model.AllowedPortModes.Active,
                "Button Play/Pause",
                1, 1);

            ButtonPlayPauseShortPush = new EventOutPortDescriptor("ButtonPlayPauseShortPush", "Play/Pause Short Push",
                "Button Play/Pause");

            ButtonPlayPauseLongPushStart = new EventOutPortDescriptor("ButtonPlayPauseLongPushStart", "Play/Pause Long Push Start",
                "Button Play/Pause");

            ButtonPlayPauseLongPushStop = new EventOutPortDescriptor("ButtonPlayPauseLongPushStop", "Play/Pause Long Push Stop",
                "Button Play/Pause");

            ButtonPlayPauseDoublePress = new EventOutPortDescriptor("ButtonPlayPauseDoublePress", "Play/Pause Double Press",
                "Button Play/Pause");

            ButtonPlayPauseToggleOn = new EventOutPortDescriptor("ButtonPlayPauseToggleOn", "Play/Pause Toggle On",
                "Button Play/Pause");

            ButtonPlayPauseToggleOff = new EventOutPortDescriptor("ButtonPlayPauseToggleOff", "Play/Pause Toggle Off",
                "Button Play/Pause");

            // Defaults to true. Its description says a toggle button has toggle on and off events
            // but no short or long push. The fixed list below matches that default: it holds the
            // Play/Pause toggle ports and none of its push or double-press ports.
            ButtonPlayPauseIsToggleButton = new BoolBlockPropertyDescriptor("ButtonPlayPauseIsToggleButton", "Play/Pause Is ToggleButton",
                true, SympholightCore.Workflow.Model.WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "If set to true the button will have toggle on and toggle off events but no short push or long push.");

            // Design-time only, unlike the min and max values, which are also runtime readable;
            // all three share the "Jog Increment Abs" group.
            PropertyEnableJogIncrementOffset = new BoolBlockPropertyDescriptor("PropertyEnableJogIncrementOffset", "Enable Increment Offset",
                false, SympholightCore.Workflow.Model.WorkflowPropertyAccess.DesignTimeOnly,
                "Create a port which will be taken as start value for Jog Increment Abs",
                "Jog Increment Abs");

            // With the defaults, the descriptions give Jog Increment Abs a range of -1000 to 1000.
            PropertyJogIncrementMinValue = new DoubleBlockPropertyDescriptor("PropertyJogIncrementMinValue", "Min Value",
                -1000, SympholightCore.Workflow.Model.WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The minimum value that Jog Increment Abs can have",
                "Jog Increment Abs");

            PropertyJogIncrementMaxValue = new DoubleBlockPropertyDescriptor("PropertyJogIncrementMaxValue", "Max Value",
                1000, SympholightCore.Workflow.Model.WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The maximum value that Jog Increment Abs can have",
                "Jog Increment Abs");

            List<IPortDescriptor> portDescriptors = new List<IPortDescriptor>
            {
                DeactivatableBlock.Enable,
                DeactivatableBlock.IsEnabled,
                GlassTouchBlock.ButtonOnOffIsPressed,
            };

            for (int i = 1; i <= NumberOfButtons; i++)
            {
                // Custom names are null for every button on this model, whereas the T6 passes
                // "Dim-" and "Dim+" for buttons 1 and 2.
                portDescriptors.Add(GlassTouchBlock.GetButtonIsPressedDescriptor(i.ToString(), null));
            }
            // Only Play/Pause IsPressed and JogPosition get PushPortValue as their
            // resume-after-pause behavior. Play/Pause IsPressed, toggle on, toggle off and short
            // push get PortHiddenAttribute(false). Long push start, long push stop and double
            // press get PortHiddenAttribute(true).
            ButtonPlayPauseIsPressed.AddAttributes(new SympholightCore.Workflow.Model.PortHiddenAttribute(false), new SympholightCore.Workflow.Model.ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue));
            ButtonPlayPauseToggleOn.AddAttributes(new SympholightCore.Workflow.Model.PortHiddenAttribute(false));
            ButtonPlayPauseToggleOff.AddAttributes(new SympholightCore.Workflow.Model.PortHiddenAttribute(false));
            ButtonPlayPauseShortPush.AddAttributes(new SympholightCore.Workflow.Model.PortHiddenAttribute(false));
            ButtonPlayPauseLongPushStart.AddAttributes(new SympholightCore.Workflow.Model.PortHiddenAttribute(true));
            ButtonPlayPauseLongPushStop.AddAttributes(new SympholightCore.Workflow.Model.PortHiddenAttribute(true));
            ButtonPlayPauseDoublePress.AddAttributes(new SympholightCore.Workflow.Model.PortHiddenAttribute(true));
            PortJogIncrementAbsoluteOffset.AddAttributes(new SympholightCore.Workflow.Model.PortInputValuesUnqueuedAttribute());
            PortJogPosition.AddAttributes(new SympholightCore.Workflow.Model.ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue));

            // After the six IsPressed ports, the model-specific outputs follow in this order:
            // Play/Pause pressed, jog position, absolute increment, relative increment, jog push.
            portDescriptors.Add(ButtonPlayPauseIsPressed);
            portDescriptors.Add(PortJogPosition);
            portDescriptors.Add(PortJogIncrementAbsolute);
            portDescriptors.Add(PortJogIncrementRelative);
            portDescriptors.Add(PortJogPush);

            for (var i = 1; i <= NumberOfButtons; i++)
            {
                portDescriptors.Add(GlassTouchBlock.GetButtonShortPushDescriptor(i.ToString(), null));
            }

            for (var i = 1; i <= NumberOfButtons; i++)
            {
                portDescriptors.Add(GlassTouchBlock.GetButtonLongPushStartDescriptor(i.ToString(), null));
            }

            for (var i = 1; i <= NumberOfButtons; i++)
            {
                portDescriptors.Add(GlassTouchBlock.GetButtonLongPushStopDescriptor(i.ToString(), null));
            }

            for (var i = 1; i <= NumberOfButtons; i++)
            {
                portDescriptors.Add(GlassTouchBlock.GetButtonDoublePressDescriptor(i.ToString(), null));
            }

            // The toggle ports interleave On/Off and Play/Pause: On/Off on, Play/Pause on, On/Off
            // off, Play/Pause off. That brings the total to 42 ports: 3 + 6 + 5 + 24 + 4.
            portDescriptors.Add(GlassTouchBlock.ButtonOnOffToggleOn);

            portDescriptors.Add(ButtonPlayPauseToggleOn);

            portDescriptors.Add(GlassTouchBlock.ButtonOnOffToggleOff);

            portDescriptors.Add(ButtonPlayPauseToggleOff);

            // Hidden from the property grid in the same way as the per-button toggle properties
            // added in the loop below.
            ButtonPlayPauseIsToggleButton.AddAttributes(new SympholightCore.Workflow.Model.BlockPropertyPropertyGridVisibleAttribute(false));

            // Ends with 19 properties: these 7 type-wide ones plus a toggle and an LED property
            // for each of the 6 buttons.
            List<BlockPropertyDescriptor> blockPropertyDescriptors = new List<BlockPropertyDescriptor>
            {
                GlassTouchBlock.BeepOnChange,
                GlassTouchBlock.LongPushThreshold,
                GlassTouchBlock.LedOnOffRepresentsInternalButtonState,
                ButtonPlayPauseIsToggleButton,
                PropertyEnableJogIncrementOffset,
                PropertyJogIncrementMinValue,
                PropertyJogIncrementMaxValue
            };

            for (var i = 1; i <= NumberOfButtons; i++)
            {
                var isToggleButtonDesc = GlassTouchBlock.GetIsToggleButtonDescriptor(i.ToString(), null);

                isToggleButtonDesc.AddAttributes(new SympholightCore.Workflow.Model.BlockPropertyPropertyGridVisibleAttribute(false));

                blockPropertyDescriptors.Add(isToggleButtonDesc);

                var desc = GlassTouchBlock.GetLedRepresentsInternalButtonStateDescriptor(i.ToString(), null);

                blockPropertyDescriptors.Add(desc);
            }

            // Built last, after both descriptor lists and all attribute changes above are
            // complete.
            Type = new DeviceBasedBlockType("GlassTouchT6R", "Glass Touch T6R", false,
                portDescriptors.ToArray(),
                blockPropertyDescriptors.ToArray());
        }
    }
}
