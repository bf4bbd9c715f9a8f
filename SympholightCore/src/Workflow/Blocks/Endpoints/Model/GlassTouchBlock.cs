using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Endpoints.Model
{
    /// <summary>
    /// Represents a Glass Touch.
    /// </summary>
    public static class GlassTouchBlock
    {
        /// <summary>
        /// Each Glass Touch model has 1-4 button on/off and 1-4 LEDs. Which one depends on the specific model.
        /// This block supports all 4 of them and disables specific buttons based on the model.
        /// </summary>

        private const string RepresentsInternalButtonStateIdentifier = "RepresentsInternalButtonState";

        /// <summary>
        /// Block type.
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// Identifier for the in port for input On/Off is Pressed.
        /// </summary>
        public static readonly BoolPortDescriptor ButtonOnOffIsPressed;

        /// <summary>
        /// Identifier for the event port for On/Off toggle on.
        /// </summary>
        public static readonly EventOutPortDescriptor ButtonOnOffToggleOn;

        /// <summary>
        /// Identifier for the event port for On/Off toggle off.
        /// </summary>
        public static readonly EventOutPortDescriptor ButtonOnOffToggleOff;

        /// <summary>
        /// Identifier for the event port for Beep Once.
        /// </summary>
        public static readonly EventInPortDescriptor BeepOnce;

        /// <summary>
        /// Identifier for the int port for LED On/Off.
        /// </summary>
        public static readonly Int64PortDescriptor LedOnOffState;

        /// <summary>
        /// Internal button state is mapped always LED state.
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor LedOnOffRepresentsInternalButtonState;

        /// <summary>
        /// Identifier for the block property to enable beep on each button touch. 
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor BeepOnChange;

        /// <summary>
        /// Long push threshold.
        /// </summary>
        public static readonly Int64BlockPropertyDescriptor LongPushThreshold;

        static GlassTouchBlock()
        {
            ButtonOnOffIsPressed = new BoolPortDescriptor("ButtonOnOffIsPressed",
                "On/Off Is Pressed",
                PortDirection.Out,
                AllowedPortModes.Active,
                "Button On/Off Is Pressed");

            ButtonOnOffToggleOn = new EventOutPortDescriptor("ButtonOnOffToggleOn",
                "On/Off Toggle On",
                "Button On/Off Toggle On");
            ButtonOnOffToggleOff = new EventOutPortDescriptor("ButtonOnOffToggleOff",
                "On/Off Toggle Off",
                "Button On/Off Toggle Off");

            BeepOnce = new EventInPortDescriptor("BeepOnce",
                "Beep Once");

            LedOnOffState = new Int64PortDescriptor("LedOnOffState",
                "LED On/Off",
                PortDirection.In,
                AllowedPortModes.Passive,
                "LED On/Off");

            // Builds "LedOnOffRepresentsInternalButtonState", the same form
            // GetLedRepresentsInternalButtonStateIdentifier gives for "OnOff".
            LedOnOffRepresentsInternalButtonState = new BoolBlockPropertyDescriptor($"Led{"OnOff"}{RepresentsInternalButtonStateIdentifier}",
                "LED Represents Internal State", true,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "If set to true the LED will represent the state of the button (pressed/not pressed).",
                "Button On/Off");

            BeepOnChange = new BoolBlockPropertyDescriptor("BeepOnChange",
                "Beep On Change",
                false,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable, "When enabled the Glass Touch will beep on each button press.");

            // Default 500 ms; a touch held longer is treated as a long push.
            LongPushThreshold = new Int64BlockPropertyDescriptor("LongPushThreshold",
                "Long Push Threshold", 500,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Time in milliseconds after which a button touch and hold is treated as a long push event.");

            // PushPortValue makes the pressed state be pushed again when the workflow resumes
            // after a pause.
            ButtonOnOffIsPressed.AddAttributes(new PortHiddenAttribute(false), new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue));
            ButtonOnOffToggleOn.AddAttributes(new PortHiddenAttribute(false));
            ButtonOnOffToggleOff.AddAttributes(new PortHiddenAttribute(false));
            LedOnOffState.AddAttributes(new PortHiddenAttribute(false));
            // Zero is allowed, so any hold may count as a long push; negative values are rejected.
            LongPushThreshold.AddAttributes(new BlockPropertyValueRangeAttribute(0L, long.MaxValue));

            // Type is created last, after every descriptor has its attributes.
            Type = new DeviceBasedBlockType("GlassTouch", "Glass Touch", false,
                new IPortDescriptor[] { ButtonOnOffIsPressed, ButtonOnOffToggleOn, ButtonOnOffToggleOff, BeepOnce, LedOnOffState },
                new BlockPropertyDescriptor[] { LedOnOffRepresentsInternalButtonState, BeepOnChange, LongPushThreshold });
        }

        /// <summary>
        /// Button is pressed identifier based on button name.
        /// </summary>
        public static string GetButtonIsPressedIdentifier(string buttonName)
        {
            return $"Button{buttonName}IsPressed";
        }

        /// <summary>
        /// Button short push identifier based on button name.
        /// </summary>
        public static string GetButtonShortPushIdentifier(string buttonName)
        {
            return $"Button{buttonName}ShortPush";
        }

        /// <summary>
        /// Button long push start identifier based on button name.
        /// </summary>
        public static string GetButtonLongPushStartIdentifier(string buttonName)
        {
            return $"Button{buttonName}LongPushStart";
        }

        /// <summary>
        /// Button long push stop identifier based on button name.
        /// </summary>
        public static string GetButtonLongPushStopIdentifier(string buttonName)
        {
            return $"Button{buttonName}LongPushStop";
        }

        /// <summary>
        /// Button double press identifier based on button name.
        /// </summary>
        public static string GetButtonDoublePressIdentifier(string buttonName)
        {
            return $"Button{buttonName}DoublePress";
        }

        /// <summary>
        /// Button toggle on identifier based on button name.
        /// </summary>
        public static string GetButtonToggleOnIdentifier(string buttonName)
        {
            return $"Button{buttonName}ToggleOn";
        }

        /// <summary>
        /// Button toggle off identifier based on button name.
        /// </summary>
        public static string GetButtonToggleOffIdentifier(string buttonName)
        {
            return $"Button{buttonName}ToggleOff";
        }

        /// <summary>
        /// Is toggle button identifier based on button name.
        /// </summary>
        public static string GetIsToggleButtonIdentifier(string buttonName)
        {
            return $"Button{buttonName}IsToggleButton";
        }

        /// <summary>
        /// Led state identifier based on (button) led name.
        /// </summary>
        public static string GetLedStateIdentifier(string buttonName)
        {
            return $"Led{buttonName}State";
        }

        /// <summary>
        /// Led toggles to represent state of the button.
        /// </summary>
        public static string GetLedRepresentsInternalButtonStateIdentifier(string buttonName)
        {
            return $"Led{buttonName}{RepresentsInternalButtonStateIdentifier}";
        }

        /// <summary>
        /// Gets the descriptor for the property which determines if the button is an automatic toggle button - that is, a short press is translated to a toggle press, and the long-push features are disabled.
        /// </summary>
        public static BoolBlockPropertyDescriptor GetIsToggleButtonDescriptor(string buttonName, string buttonCustomDisplayName = null)
        {
            return new BoolBlockPropertyDescriptor(GetIsToggleButtonIdentifier(buttonName),
                $"{buttonCustomDisplayName ?? buttonName} Is ToggleButton", false,
                 WorkflowPropertyAccess.DesignTimeRuntimeReadable, "If set to true the button will have toggle on and toggle off events but no short push or long push.");
        }

        /// <summary>
        /// Gets the descriptor for the property which determines if the LED associated with 
        /// this button should represent the state of the button (held down and toggled)
        /// </summary>
        public static BoolBlockPropertyDescriptor GetLedRepresentsInternalButtonStateDescriptor(string buttonName, string buttonCustomDisplayName = null)
        {
            return new BoolBlockPropertyDescriptor(GetLedRepresentsInternalButtonStateIdentifier(buttonName),
                "LED Represents Internal State",
                true,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "If set to true the LED will repesent the state of the button (pressed/not pressed).",
                $"Button {buttonCustomDisplayName ?? buttonName}");
        }

        /// <summary>
        /// Ordinal prefix check plus a substring check; "ButtonXIsToggleButton" matches, though the
        /// suffix need not be at the end.
        /// </summary>
        internal static bool IsToogleButtonIdentifier(string buttonName)
        {
            return buttonName.StartsWith("Button", StringComparison.Ordinal) && buttonName.Contains("IsToggleButton");
        }

        internal static string ExtractButtonNameFromIsToggleButtonIdentifier(string isToggleButtonIdentifier)
        {
            // Strips the 6-character "Button" prefix and 14-character "IsToggleButton" suffix, so
            // "ButtonUpIsToggleButton" yields "Up". Shorter input throws.
            return isToggleButtonIdentifier.Substring(6, isToggleButtonIdentifier.Length - 6 - 14);
        }

        internal static string ExtractButtonNameFromLedRepresentsInternalStateIdentifier(string ledRepresentsInternalStateIdentifier)
        {
            // Strips "Led" and the RepresentsInternalButtonState suffix, so
            // "LedUpRepresentsInternalButtonState" yields "Up".
            return ledRepresentsInternalStateIdentifier.Substring(3, ledRepresentsInternalStateIdentifier.Length - 3 - RepresentsInternalButtonStateIdentifier.Length);
        }

        internal static BoolPortDescriptor GetButtonIsPressedDescriptor(string buttonName, string buttonCustomDisplayName = null)
        {
            BoolPortDescriptor descriptor =  new BoolPortDescriptor(GetButtonIsPressedIdentifier(buttonName),
                $"{buttonCustomDisplayName ?? buttonName} Is Pressed",
                PortDirection.Out,
                AllowedPortModes.Active,
                $"{buttonCustomDisplayName ?? buttonName} Is Pressed");
            // Same pressed-state resume behaviour as the fixed On/Off button.
            descriptor.AddAttributes(new PortHiddenAttribute(false), new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue));
            return descriptor;
        }

        internal static EventOutPortDescriptor GetButtonShortPushDescriptor(string buttonName, string buttonCustomDisplayName = null)
        {
            EventOutPortDescriptor descriptor = new EventOutPortDescriptor(GetButtonShortPushIdentifier(buttonName),
                $"{buttonCustomDisplayName ?? buttonName} Short Push",
                $"{buttonCustomDisplayName ?? buttonName} Short Push");
            descriptor.AddAttributes(new PortHiddenAttribute(false));
            return descriptor;
        }

        internal static EventOutPortDescriptor GetButtonLongPushStartDescriptor(string buttonName, string buttonCustomDisplayName = null)
        {
            EventOutPortDescriptor descriptor = new EventOutPortDescriptor(GetButtonLongPushStartIdentifier(buttonName),
                $"{buttonCustomDisplayName ?? buttonName} Long Push Start",
                $"{buttonCustomDisplayName ?? buttonName} Long Push Start");
            // Long push and double press ports start hidden, unlike short push and toggle ports.
            descriptor.AddAttributes(new PortHiddenAttribute(true));
            return descriptor;
        }

        internal static EventOutPortDescriptor GetButtonLongPushStopDescriptor(string buttonName, string buttonCustomDisplayName = null)
        {
            EventOutPortDescriptor descriptor = new EventOutPortDescriptor(GetButtonLongPushStopIdentifier(buttonName),
                $"{buttonCustomDisplayName ?? buttonName} Long Push Stop",
                $"{buttonCustomDisplayName ?? buttonName} Long Push Stop");
            descriptor.AddAttributes(new PortHiddenAttribute(true));
            return descriptor;
        }

        internal static EventOutPortDescriptor GetButtonDoublePressDescriptor(string buttonName, string buttonCustomDisplayName = null)
        {
            EventOutPortDescriptor descriptor = new EventOutPortDescriptor(GetButtonDoublePressIdentifier(buttonName),
                $"{buttonCustomDisplayName ?? buttonName} Double Press",
                $"{buttonCustomDisplayName ?? buttonName} Double Press");
            descriptor.AddAttributes(new PortHiddenAttribute(true));
            return descriptor;
        }

        internal static EventOutPortDescriptor GetButtonToggleOnDescriptor(string buttonName, string buttonCustomDisplayName = null)
        {
            EventOutPortDescriptor descriptor = new EventOutPortDescriptor(GetButtonToggleOnIdentifier(buttonName),
                $"{buttonCustomDisplayName ?? buttonName} Toggle On",
                $"{buttonCustomDisplayName ?? buttonName} Toggle On");
            descriptor.AddAttributes(new PortHiddenAttribute(false));
            return descriptor;
        }

        internal static EventOutPortDescriptor GetButtonToggleOffDescriptor(string buttonName, string buttonCustomDisplayName = null)
        {
            EventOutPortDescriptor descriptor = new EventOutPortDescriptor(GetButtonToggleOffIdentifier(buttonName),
                $"{buttonCustomDisplayName ?? buttonName} Toggle Off",
                $"{buttonCustomDisplayName ?? buttonName} Toggle Off");
            descriptor.AddAttributes(new PortHiddenAttribute(false));
            return descriptor;
        }

        internal static Int64PortDescriptor GetLedStateDescriptor(string buttonName, string buttonCustomDisplayName = null)
        {
            Int64PortDescriptor descriptor = new Int64PortDescriptor(GetLedStateIdentifier(buttonName),
                $"LED {buttonCustomDisplayName ?? buttonName}",
                PortDirection.In,
                AllowedPortModes.Passive,
                $"LED {buttonCustomDisplayName ?? buttonName}");
            descriptor.AddAttributes(new PortHiddenAttribute(false));
            return descriptor;
        }

        internal static string ExtractCustomDisplayNameFromDescriptor(string buttonName, BlockPropertyDescriptor descriptor)
        {
            string prefix = "Button ";
            // Category equal to "Button " plus the name means no custom display name was set, so
            // null is returned.
            if (descriptor.Category.Equals($"{prefix}{buttonName}"))
                return null;

            // Cut off "Button " introductory term
            return descriptor.Category.Substring(prefix.Length);
        }

    }
}
