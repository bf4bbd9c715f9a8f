/*
 * Defines the four DALI input device types (invalid input, light sensor, PIR and button) and the
 * attribute descriptors each carries, and answers whether a device or device type is one of them.
 * Static field initializers first build the identifier and display strings and then the
 * descriptors from them. The static constructor then calls GenerateSystemDeviceType once per type,
 * which picks the descriptor list by identifier and registers the input device function. The
 * membership checks compare against the four instances created here, so they only match those
 * exact objects.
 */
#region using

using System.Collections.Generic;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Configuration.Types;

#endregion

namespace Torverex.OldRenderEngine.Dali
{
    /// <summary>
    /// class for managing dali-input device types
    /// </summary>
    public static class DaliInputTypes
    {
        /// <summary>
        /// Assigned only in the static constructor; these four instances are the sole values
        /// IsDaliInputDeviceType accepts.
        /// </summary>
        public static readonly ISystemDeviceType DaliInvalidInput;
        public static readonly ISystemDeviceType DaliLightSensor;
        public static readonly ISystemDeviceType DaliPir;
        public static readonly ISystemDeviceType DaliButton;

        /// <summary>
        /// Passed as the identifier of each device type and compared by string value in
        /// GenerateSystemDeviceType to choose its attribute list.
        /// </summary>
        public static readonly string IdentifierDaliInvalidInput = "def3940a-0040-4b96-8720-54c3dcae3528";
        public static readonly string IdentifierDaliLightSensor = "30c1072c-dae0-460f-8c0d-f7fbb9e13938";
        public static readonly string IdentifierDaliPir = "2819cd42-8031-4e18-8a69-e824c1c6a40b";
        public static readonly string IdentifierDaliButton = "2c714504-1e93-43ca-b1f2-46f0c5c3b973";

        /// <summary>
        /// Static field initializers run in textual order, so these identifier and display strings
        /// are set before the descriptors below read them; moving a descriptor above its strings
        /// would pass null. The descriptors receive these values once, during type initialization.
        /// </summary>
        public static string IdentifierInpIsPlugAndPlay                = "6a9a3b46-1d0e-40e8-8227-36eb7316b006";
        public static string IdentifierBtnShortPress                   = "f224a609-8b86-42b9-9a06-c230facc5f8d";
        public static string IdentifierBtnLongPress                    = "aa473ea1-55b9-4eab-b9ab-30bf0de3a349";
        public static string IdentifierBtnDoublePress                  = "b1475e40-7cf4-4ff4-8bd5-c8dbdb186227";
        public static string IdentifierBtnSwitch                       = "dec4ce76-d15c-4996-b06b-dfa87ac02048";
        public static string IdentifierPirBlockTimeMin                 = "c57585f3-8695-4c94-875b-9f5eb08cd738";
        public static string IdentifierPirBlockTimeMax                 = "78582573-15fe-42c0-82b6-e8ecae80ebd9";
        public static string IdentifierLsLuxMin                        = "cbef0881-3c76-4623-9969-fde872288e42";
        public static string IdentifierLsLuxMax                        = "b5387ba4-9a46-44d2-9118-bf0419890527";
        public static string IdentifierLsDelta                         = "6fade1ea-b279-4cf4-8aee-aafee8ab659e";
        public static string IdentifierLsSendTimeMin                   = "c3f2f68a-353c-48fb-b2b1-d5c1877aad9f";
        public static string IdentifierLsSendTimeMax                   = "12663813-5bcf-4959-a5d4-508cb7c2ce5b";
        public static string IdentifierLsHighResolution                = "6acfe6ec-f0ad-4bee-bc28-39fa30fa4a97";
                                                               
        public static string DisplayTextInpIsPlugAndPlay               = "Hot-Pluggable";
        public static string DisplayTextBtnShortPress                  = "Short Press";
        public static string DisplayTextBtnLongPress                   = "Long Press";
        public static string DisplayTextBtnDoublePress                 = "Double Press";
        public static string DisplayTextBtnSwitch                      = "Button as Switch";
        public static string DisplayTextPirBlockTimeMin                = "Minimum Block Time";
        public static string DisplayTextPirBlockTimeMax                = "Maximum Block Time";
        public static string DisplayTextLsLuxMin                       = "Minimum Lux";
        public static string DisplayTextLsLuxMax                       = "Maximum Lux";
        public static string DisplayTextLsDelta                        = "Percentage Change";
        public static string DisplayTextLsSendTimeMin                  = "Sampling Time";
        public static string DisplayTextLsSendTimeMax                  = "Forced Sampling Time";
        public static string DisplayTextLsHighResolution               = "Increased Range";

        /// <summary>
        /// Shared by the button, PIR and light sensor types: each of their attribute lists starts
        /// with this same instance.
        /// </summary>
        public static readonly BoolAttributeDescriptor AttributeInpIsPlugAndPlay       = new BoolAttributeDescriptor(IdentifierInpIsPlugAndPlay, DisplayTextInpIsPlugAndPlay, true); 

        public static readonly BoolAttributeDescriptor AttributeBtnShortPress          = new BoolAttributeDescriptor(IdentifierBtnShortPress, DisplayTextBtnShortPress, true);
        public static readonly BoolAttributeDescriptor AttributeBtnLongPress           = new BoolAttributeDescriptor(IdentifierBtnLongPress, DisplayTextBtnLongPress, true);
        public static readonly BoolAttributeDescriptor AttributeBtnDoublePress         = new BoolAttributeDescriptor(IdentifierBtnDoublePress, DisplayTextBtnDoublePress,true);
        /// <summary>
        /// Unlike the three press attributes above, this one is built with false as its third
        /// argument.
        /// </summary>
        public static readonly BoolAttributeDescriptor AttributeBtnSwitch              = new BoolAttributeDescriptor(IdentifierBtnSwitch, DisplayTextBtnSwitch, false);

        /// <summary>
        /// The two block time descriptors differ only in their fourth argument, 1 for the minimum
        /// and 0 for the maximum; both end at 255.
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributePirBlockTimeMin     = new IntegerAttributeDescriptor(IdentifierPirBlockTimeMin, DisplayTextPirBlockTimeMin, 10, 1, 255);
        public static readonly IntegerAttributeDescriptor AttributePirBlockTimeMax     = new IntegerAttributeDescriptor(IdentifierPirBlockTimeMax, DisplayTextPirBlockTimeMax, 10, 0, 255);

        public static readonly IntegerAttributeDescriptor AttributeLsLuxMin            = new IntegerAttributeDescriptor(IdentifierLsLuxMin, DisplayTextLsLuxMin, 0, 0, int.MaxValue);
        public static readonly IntegerAttributeDescriptor AttributeLsLuxMax            = new IntegerAttributeDescriptor(IdentifierLsLuxMax, DisplayTextLsLuxMax, 800, 1, int.MaxValue);
        public static readonly IntegerAttributeDescriptor AttributeLsDelta             = new IntegerAttributeDescriptor(IdentifierLsDelta, DisplayTextLsDelta, 3, 3, 24);
        /// <summary>
        /// The only double descriptor here, so its last argument can be the fractional 15.75, while
        /// the matching SendTimeMax descriptor is an integer one ending at 155.
        /// </summary>
        public static readonly DoubleAttributeDescriptor  AttributeLsSendTimeMin       = new DoubleAttributeDescriptor(IdentifierLsSendTimeMin, DisplayTextLsSendTimeMin, 0, 0, 15.75);
        public static readonly IntegerAttributeDescriptor AttributeLsSendTimeMax       = new IntegerAttributeDescriptor(IdentifierLsSendTimeMax, DisplayTextLsSendTimeMax, 0, 0, 155);
        public static readonly BoolAttributeDescriptor    AttributeLsHighResolution    = new BoolAttributeDescriptor(IdentifierLsHighResolution, DisplayTextLsHighResolution, false);  
        /// <summary>
        /// Runs after every static field initializer above, so GenerateSystemDeviceType sees the
        /// identifiers and descriptors already set. All four types share the category "Dali-Input".
        /// </summary>
        static DaliInputTypes()
        {
            DaliInvalidInput = GenerateSystemDeviceType("UNKNOWN SYSTEM DEVICE", IdentifierDaliInvalidInput, "Dali-Input");
            DaliLightSensor = GenerateSystemDeviceType("Dali-Light-Sensor", IdentifierDaliLightSensor, "Dali-Input");
            DaliPir = GenerateSystemDeviceType("Dali-PIR", IdentifierDaliPir, "Dali-Input");
            DaliButton = GenerateSystemDeviceType("Dali-Button", IdentifierDaliButton, "Dali-Input");

        }

        /// <summary>
        /// A null device gives false; otherwise the answer depends only on the device's Type,
        /// passed to IsDaliInputDeviceType.
        /// </summary>
        public static bool IsDaliInputDevice(ISystemDevice device)
        {
            return device != null && IsDaliInputDeviceType(device.Type);
        }
        
        /// <summary>
        /// ISystemDeviceType is an interface, so == here compares references: a type built
        /// elsewhere with the same identifier returns false. DaliInvalidInput counts as an input
        /// type here even though DaliTypes.TypeCollection leaves it out.
        /// </summary>
        public static bool IsDaliInputDeviceType(ISystemDeviceType deviceType)
        {
            return 
                deviceType != null &&
                (deviceType == DaliButton || 
                deviceType == DaliLightSensor || 
                deviceType == DaliPir || 
                deviceType == DaliInvalidInput);
        }

        /// <summary>
        /// Builds one device type: the identifier selects the attribute list (5 descriptors for the
        /// button, 3 for the PIR, 7 for the light sensor), and any other identifier, such as
        /// IdentifierDaliInvalidInput, leaves the list null. Each call makes a new list, but the
        /// descriptor objects in it are the shared static instances.
        /// </summary>
        private static ISystemDeviceType GenerateSystemDeviceType(string description, string identifier, string category)
        {
            List<AttributeDescriptorBase> attributes = null;
            // String == compares values, so a different string instance with the same text still
            // selects the button list.
            if(identifier == IdentifierDaliButton)
                attributes = new List<AttributeDescriptorBase>
                                 {
                                     AttributeInpIsPlugAndPlay,
                                     AttributeBtnShortPress,
                                     AttributeBtnLongPress,
                                     AttributeBtnDoublePress,
                                     AttributeBtnSwitch
                };
            else if (identifier == IdentifierDaliPir)
                attributes = new List<AttributeDescriptorBase>
                                 {
                                     AttributeInpIsPlugAndPlay,
                                     AttributePirBlockTimeMin,
                                     AttributePirBlockTimeMax
                };
            else if (identifier == IdentifierDaliLightSensor)
                attributes = new List<AttributeDescriptorBase>
                                 {
                                     AttributeInpIsPlugAndPlay,
                                     AttributeLsLuxMin,
                                     AttributeLsLuxMax,
                                     AttributeLsDelta,
                                     AttributeLsSendTimeMin,
                                     AttributeLsSendTimeMax,
                                     AttributeLsHighResolution
                };

            // Only category, description, identifier and the attribute list vary per call; the
            // other arguments are the same for every DALI input type, and the attribute list may
            // be null.
            var type = new SystemDeviceType(category,
                                        null,
                                        description,
                                        null,
                                        identifier,
                                        false,
                                        attributes,
                                        null,
                                        0);
            // Every type built here, the invalid input included, is mapped to the DALI input
            // device function.
            type.SetDeviceFunctionMapping(DaliDeviceFunctions.Input, null);
            return type;
        }
    }
}
