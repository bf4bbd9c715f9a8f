/*
 * Defines the DALI standard input push-button device type. Twelve configuration attributes, four
 * timers and eight event enables, are described by static descriptor fields. The static
 * constructor gathers them into a SystemDeviceType, attaches the DALI line input function and
 * registers the type in DaliTypes.TypeCollection. The constructor runs once, the first time the
 * class is touched, for example when DaliStdInputTypes reads DeviceType. Static fields initialize
 * in textual order before that constructor body, so the identifier and description strings are in
 * place when the descriptors are created.
 */
using System.Collections.Generic;

using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Configuration;

namespace Torverex.Devices.Interfaces.Dali
{
    public class DaliStdInputPushButtonType
    {
        #region Standard Identifiers & Names

        /// <summary>
        /// Four-letter codes passed as the first argument of each attribute descriptor below. These
        /// fields are writable, but reassigning one after class initialization leaves the already
        /// built descriptor unchanged, since its value was passed when the descriptor field was
        /// initialized.
        /// </summary>
        public static string IdentifierShortTimer = "ITMR";
        public static string IdentifierDoubleTimer = "DTMR";
        public static string IdentifierRepeatTimer = "RTMR";
        public static string IdentifierStuckTimer = "STMR";
        public static string IdentifierEnableButtonReleasedEvent = "ERLS";
        public static string IdentifierEnableButtonPressedEvent = "EPRS";
        public static string IdentifierEnableShortPressEvent = "ESPR";
        public static string IdentifierEnableDoublePressEvent = "EDPR";
        public static string IdentifierEnableLongPressStartEvent = "ELRS";
        public static string IdentifierEnableLongPressRepeatEvent = "ELRP";
        public static string IdentifierEnableLongPressStopEvent = "ELRE";
        public static string IdentifierEnableButtonStuckFreeEvent = "ESFR";

        public static string NameShortTimer = "Input Short Timer";
        public static string NameDoubleTimer = "Input Double Timer";
        public static string NameRepeatTimer = "Input Repeat Timer";
        public static string NameStuckTimer = "Input Stuck Timer";
        public static string NameEnableButtonReleasedEvent = "Enable Button Released Event";
        public static string NameEnableButtonPressedEvent = "Enable Button Pressed Event";
        public static string NameEnableShortPressEvent = "Enable Short Pressed Event";
        public static string NameEnableDoublePressEvent = "Enable Double Pressed Event";
        public static string NameEnableLongPressStartEvent = "Enable Long Press Start Event";
        public static string NameEnableLongPressRepeatEvent = "Enable Long Press Repeat Event";
        public static string NameEnableLongPressStopEvent = "Enable Long Press Stop Event";
        public static string NameEnableButtonStuckFreeEvent = "Enable Button Stuck Free Event";

        /// <summary>
        /// Passed as the second argument of each descriptor; the three timer texts state
        /// milliseconds while the stuck timer text states [dS], so its numbers use a different unit
        /// from the other three.
        /// </summary>
        public static string DescriptionShortTimer = "Input Short Timeout in [ms]";
        public static string DescriptionDoubleTimer = "Input Double Timeout in [ms]";
        public static string DescriptionRepeatTimer = "Input Repeat Timeout in [ms]";
        public static string DescriptionStuckTimer = "Input Stuck Timer [dS]";
        public static string DescriptionEnableButtonReleasedEvent = "Enable Button Released Event";
        public static string DescriptionEnableButtonPressedEvent = "Enable Button Pressed Event";
        public static string DescriptionEnableShortPressEvent = "Enable Short Pressed Event";
        public static string DescriptionEnableDoublePressEvent = "Enable Double Pressed Event";
        public static string DescriptionEnableLongPressStartEvent = "Enable Long Press Start Event";
        public static string DescriptionEnableLongPressRepeatEvent = "Enable Long Press Repeat Event";
        public static string DescriptionEnableLongPressStopEvent = "Enable Long Press Stop Event";
        public static string DescriptionEnableButtonStuckFreeEvent = "Enable Button Stuck Free Event";

        #endregion Standard Identifiers & Names

        #region Instance Attributes

        /// <summary>
        /// Assigned only in the static constructor below; readonly prevents later replacement, so
        /// the reference comparisons in DaliStdInputTypes keep matching this instance.
        /// </summary>
        public static readonly ISystemDeviceType DeviceType;

        public static readonly string Manufacturer = "HighCoTec GmbH";
        public static readonly string Name = "PushButton";
        public static readonly string SuggestedName = "DALI-PushButton";
        public static readonly string Identifier = "KeyPad";

        /// <summary>
        /// In each timer descriptor the first number lies within the range of the other two: 500 in
        /// 200..5100, 10 in 0..2000, 160 in 100..2000 and 20 in 5..255.
        /// </summary>
        public static readonly UintAttributeDescriptor AttributeShortTimer = new UintAttributeDescriptor(IdentifierShortTimer, DescriptionShortTimer, 500, 200, 5100);
        public static readonly UintAttributeDescriptor AttributeDoubleTimer = new UintAttributeDescriptor(IdentifierDoubleTimer, DescriptionDoubleTimer, 10, 0, 2000);
        public static readonly UintAttributeDescriptor AttributeRepeatTimer = new UintAttributeDescriptor(IdentifierRepeatTimer, DescriptionRepeatTimer, 160, 100, 2000);
        public static readonly UintAttributeDescriptor AttributeStuckTimer = new UintAttributeDescriptor(IdentifierStuckTimer, DescriptionStuckTimer, 20, 5, 255);
        /// <summary>
        /// Event enables start with released, short press, long press start and long press stop on,
        /// and pressed, double press, long press repeat and stuck free off.
        /// </summary>
        public static readonly BoolAttributeDescriptor AttributeEnableButtonReleasedEvent = new BoolAttributeDescriptor(IdentifierEnableButtonReleasedEvent, DescriptionEnableButtonReleasedEvent, true);
        public static readonly BoolAttributeDescriptor AttributeEnableButtonPressedEvent = new BoolAttributeDescriptor(IdentifierEnableButtonPressedEvent, DescriptionEnableButtonPressedEvent, false);
        public static readonly BoolAttributeDescriptor AttributeEnableShortPressEvent = new BoolAttributeDescriptor(IdentifierEnableShortPressEvent, DescriptionEnableShortPressEvent, true);
        public static readonly BoolAttributeDescriptor AttributeEnableDoublePressEvent = new BoolAttributeDescriptor(IdentifierEnableDoublePressEvent, DescriptionEnableDoublePressEvent, false);
        public static readonly BoolAttributeDescriptor AttributeEnableLongPressStartEvent = new BoolAttributeDescriptor(IdentifierEnableLongPressStartEvent, DescriptionEnableLongPressStartEvent, true);
        public static readonly BoolAttributeDescriptor AttributeEnableLongPressRepeatEvent = new BoolAttributeDescriptor(IdentifierEnableLongPressRepeatEvent, DescriptionEnableLongPressRepeatEvent, false);
        public static readonly BoolAttributeDescriptor AttributeEnableLongPressStopEvent = new BoolAttributeDescriptor(IdentifierEnableLongPressStopEvent, DescriptionEnableLongPressStopEvent, true);
        public static readonly BoolAttributeDescriptor AttributeEnableButtonStuckFreeEvent = new BoolAttributeDescriptor(IdentifierEnableButtonStuckFreeEvent, DescriptionEnableButtonStuckFreeEvent, false);

        #endregion Instance Attributes

        #region Type Definitions

        static DaliStdInputPushButtonType()
        {
            // All twelve descriptors above are handed to SystemDeviceType, in this order.
            List<AttributeDescriptorBase> attributeDescriptorBases = new List<AttributeDescriptorBase>
            {
                AttributeShortTimer,
                AttributeDoubleTimer,
                AttributeRepeatTimer,
                AttributeStuckTimer,
                AttributeEnableButtonReleasedEvent,
                AttributeEnableButtonPressedEvent,
                AttributeEnableShortPressEvent,
                AttributeEnableDoublePressEvent,
                AttributeEnableLongPressStartEvent,
                AttributeEnableLongPressRepeatEvent,
                AttributeEnableLongPressStopEvent,
                AttributeEnableButtonStuckFreeEvent
            };

            // Unlike the template, this passes SuggestedName as the last argument.
            DeviceType = new SystemDeviceType(Manufacturer, null, Name, null, Identifier, false, attributeDescriptorBases, null, 0, SuggestedName);
            // Because Manufacturer contains "HighCoTec GmbH", CreateDaliLineInputFunction sets the
            // layout flag it derives from that check to true; the null channel descriptor is
            // forwarded to CreateFunction unchanged.
            DeviceType.CreateDaliLineInputFunction(DaliStdInputDeviceFunctionDescriptor.Type, null);

            // Registering in the constructor means the type joins DaliTypes.TypeCollection exactly
            // once, when this class is first initialized.
            DaliTypes.TypeCollection.Add(DeviceType);
        }

        #endregion Type Definitions
    }
}
