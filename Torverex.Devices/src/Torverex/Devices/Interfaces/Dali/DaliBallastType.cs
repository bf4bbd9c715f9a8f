using System;
using System.Collections.Generic;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Rendering;
using Torverex.Devices.Interfaces.Dali.Faders;
using Torverex.Devices.Interfaces.Dali.Topology;

namespace Torverex.Devices.Interfaces.Dali
{
#pragma warning disable 1591

    /// <summary>
    /// Dali Address
    /// </summary>
    public sealed class DaliAddressDescriptor : DeviceFunctionAddressDescriptor
    {
    }

    /// <summary>
    /// Maps between the two DALI colour enums one member at a time, in both directions. A member
    /// that is added to either enum must be added to both switches, or it falls through to the
    /// default.
    /// </summary>
    public class DaliBallastColorConvert
    {
        public static DaliBallastColor ConvertToDaliBallastColor(DaliBallastColorType colorType)
        {
            switch (colorType)
            {
                case DaliBallastColorType.Intensity:
                    return DaliBallastColor.Intensity;
                case DaliBallastColorType.Dt8ColorTemperature:
                    return DaliBallastColor.Dt8ColorTemperature;
                case DaliBallastColorType.Dt8ColorRgb:
                    return DaliBallastColor.Dt8ColorRgb;
                case DaliBallastColorType.Dt8ColorRgbw:
                    return DaliBallastColor.Dt8ColorRgbw;
                case DaliBallastColorType.ChannelTemperatureWarm:
                    return DaliBallastColor.ChannelTemperatureWarm;
                case DaliBallastColorType.ChannelTemperatureCold:
                    return DaliBallastColor.ChannelTemperatureCold;
                case DaliBallastColorType.ChannelColorRed:
                    return DaliBallastColor.ChannelColorRed;
                case DaliBallastColorType.ChannelColorGreen:
                    return DaliBallastColor.ChannelColorGreen;
                case DaliBallastColorType.ChannelColorBlue:
                    return DaliBallastColor.ChannelColorBlue;
            }
            // Any value not listed above, including an undefined cast integer, falls back to
            // Intensity rather than throwing.
            return DaliBallastColor.Intensity;
        }

        /// <summary>
        /// Inverse of ConvertToDaliBallastColor. For the nine listed members, converting one way
        /// and then back returns the starting value.
        /// </summary>
        public static DaliBallastColorType ConvertToDaliBallastColorType(DaliBallastColor color)
        {
            switch (color)
            {
                case DaliBallastColor.Intensity:
                    return DaliBallastColorType.Intensity;
                case DaliBallastColor.Dt8ColorTemperature:
                    return DaliBallastColorType.Dt8ColorTemperature;
                case DaliBallastColor.Dt8ColorRgb:
                    return DaliBallastColorType.Dt8ColorRgb;
                case DaliBallastColor.Dt8ColorRgbw:
                    return DaliBallastColorType.Dt8ColorRgbw;
                case DaliBallastColor.ChannelTemperatureWarm:
                    return DaliBallastColorType.ChannelTemperatureWarm;
                case DaliBallastColor.ChannelTemperatureCold:
                    return DaliBallastColorType.ChannelTemperatureCold;
                case DaliBallastColor.ChannelColorRed:
                    return DaliBallastColorType.ChannelColorRed;
                case DaliBallastColor.ChannelColorGreen:
                    return DaliBallastColorType.ChannelColorGreen;
                case DaliBallastColor.ChannelColorBlue:
                    return DaliBallastColorType.ChannelColorBlue;
            }
            // Unlisted values fall back to Intensity, the same as in the opposite direction.
            return DaliBallastColorType.Intensity;
        }
    }

    /// <summary>
    /// Descriptor of the stream-driver functionality for a Dali line
    /// </summary>
    public sealed class DaliBallastDeviceFunctionDescriptor : DeviceFunctionChannelDescriptor
    {
        /// <summary>
        /// Device function type of the Dalibus interface
        /// </summary>
        public readonly DeviceFunctionType Type;

        /// <summary>
        /// One value of intensity is being sent to the DALI device
        /// </summary>
        public readonly ChannelType IntensityChannel;

        /// <summary>
        /// Default constructor
        /// </summary>
        public DaliBallastDeviceFunctionDescriptor()
        {
            // The function type binds the ballast to the DALI line input bus interface. A new
            // DeviceFunctionType is built each time this constructor runs, so two descriptors
            // never share the same Type instance.
            Type = new DeviceFunctionType("dalidevice", DaliBallastFuncSpec.Class, DaliLineInputBusInterface.Type, null, null);

            // per value 
            IntensityChannel = DaliBallastType.SingleValueChannel;
        }
    }

    /// <summary>
    /// Device type: DALI Ballast
    /// </summary>
    public static class DaliBallastType
    {
        /// <summary>
        /// DALI ballast device type
        /// </summary>
        public static readonly ISystemDeviceType DaliBallast;

        #region Attributes

        /// <summary>
        /// Fade time attribute: Identifier
        /// </summary>
        public static string IdentifierFadeTime;
        /// <summary>
        /// Fade rate attribute: Identifier
        /// </summary>
        public static string IdentifierFadeRate;
        /// <summary>
        /// Minimal level attribute: Identifier
        /// </summary>
        public static string IdentifierMinLevel;
        /// <summary>
        /// Maximal level attribute: Identifier
        /// </summary>
        public static string IdentifierMaxLevel;
        /// <summary>
        /// System failure level attribute: Identifier
        /// </summary>
        public static string IdentifierSystemFailureLevel;
        /// <summary>
        /// Power on level attribute: Identifier
        /// </summary>
        public static string IdentifierPowerOnLevel;
        /// <summary>
        /// Electric power light off attribute: Identifier
        /// </summary>
        public static string IdentifierElectricPowerLightOff;
        /// <summary>
        /// Electric power minimal attribute: Identifier
        /// </summary>
        public static string IdentifierElectricPowerMin;
        /// <summary>
        /// Electric power maximal attribute: Identifier
        /// </summary>
        public static string IdentifierElectricPowerMax;
        /// <summary>
        /// Scenes definition attribute: Identifier
        /// </summary>
        public static string IdentifierSceneDefinition;
        /// <summary>
        /// Dimming curve attribute: Identifier
        /// </summary>
        public static string IdentifierDimmingCurve;
        /// <summary>
        /// Color type attribute: Identifier
        /// </summary>
        public static string IdentifierColorType;
        /// <summary>
        /// Color temperature minimal attribute: Identifier
        /// </summary>
        public static string IdentifierColorTemperatureMin;
        /// <summary>
        /// Color temperature maximal attribute: Identifier
        /// </summary>
        public static string IdentifierColorTemperatureMax;

        /// <summary>
        /// Fade time attribute: Display name
        /// </summary>
        public static string DisplayTextFadeTime;
        /// <summary>
        /// Fade rate attribute: Display name
        /// </summary>
        public static string DisplayTextFadeRate;
        /// <summary>
        /// Minimal level attribute: Display name
        /// </summary>
        public static string DisplayTextMinLevel;
        /// <summary>
        /// Maximal level attribute: Display name
        /// </summary>
        public static string DisplayTextMaxLevel;
        /// <summary>
        /// System failure level attribute: Display name
        /// </summary>
        public static string DisplayTextSystemFailureLevel;
        /// <summary>
        /// Power on level attribute: Display name
        /// </summary>
        public static string DisplayTextPowerOnLevel;
        /// <summary>
        /// Electric power light off attribute: Display name
        /// </summary>
        public static string DisplayTextElectricPowerLightOff;
        /// <summary>
        /// Electric power minimal attribute: Display name
        /// </summary>
        public static string DisplayTextElectricPowerMin;
        /// <summary>
        /// Electric power maximal attribute: Display name
        /// </summary>
        public static string DisplayTextElectricPowerMax;
        /// <summary>
        /// Scenes definition attribute: Display name
        /// </summary>
        public static string DisplayTextSceneDefinition;
        /// <summary>
        /// Dimming curve attribute: Display name
        /// </summary>
        public static string DisplayTextDimmingCurve;
        /// <summary>
        /// Color type attribute: Display name
        /// </summary>
        public static string DisplayTextColorType;

        /// <summary>
        /// Color temperature minimal attribute: Display name
        /// </summary>
        public static string DisplayTextColorTemperatureMin;

        /// <summary>
        /// Color temperature maximal attribute: Display name
        /// </summary>
        public static string DisplayTextColorTemperatureMax;

        /// <summary>
        /// Channel type of the single-value device channel
        /// </summary>
        public static readonly ChannelType SingleValueChannel = new ChannelType("dalidevice");

        /// <summary>
        /// Descriptor of the single-value stream driver function
        /// </summary>
        public static readonly DaliBallastDeviceFunctionDescriptor DaliBallastDescriptor = new DaliBallastDeviceFunctionDescriptor();

        /// <summary>
        /// Fade time attribute
        /// </summary>
        public static readonly EnumAttributeDescriptor<DaliBallastFadeTimeType> AttributeFadeTime = new EnumAttributeDescriptor<DaliBallastFadeTimeType>("faderfadetime", "Fade time", DaliBallastFadeTimeType.Fade1);

        /// <summary>
        /// Fade rate attribute
        /// </summary>
        public static readonly EnumAttributeDescriptor<DaliBallastFadeRateType> AttributeFadeRate = new EnumAttributeDescriptor<DaliBallastFadeRateType>("faderadefaderate", "Fade rate", DaliBallastFadeRateType.Steps45);

        /// <summary>
        /// Minimal level attribute
        /// </summary>
        public static readonly DoubleAttributeDescriptor AttributeMinLevel = new DoubleAttributeDescriptor("fadermin", "Minimal level", 0.1, 0.1, 100.0);

        /// <summary>
        /// Maximal level attribute
        /// </summary>
        public static readonly DoubleAttributeDescriptor AttributeMaxLevel = new DoubleAttributeDescriptor("fadermax", "Maximal level", 100.0, 0.1, 100.0);

        /// <summary>
        /// System failure level attribute
        /// </summary>
        public static readonly DoubleAttributeDescriptor AttributeSystemFailureLevel = new DoubleAttributeDescriptor("faderfailure", "System failure level", 100.0, -1.0, 100.0);

        /// <summary>
        /// Power on level attribute
        /// </summary>
        public static readonly DoubleAttributeDescriptor AttributePowerOnLevel = new DoubleAttributeDescriptor("faderpoweron", "Power on level", -1.0, -1.0, 100.0);

        /// <summary>
        /// Electric power light off attribute
        /// </summary>
        public static readonly DoubleAttributeDescriptor AttributeElectricPowerLightOff = new DoubleAttributeDescriptor("faderlampoff", "Electric power light off", 5.0, 0.0, 10000000.0);

        /// <summary>
        /// Electric power minimal attribute
        /// </summary>
        public static readonly DoubleAttributeDescriptor AttributeElectricPowerMin = new DoubleAttributeDescriptor("faderlampmin", "Electric power minimal", 10.0, 0.0, 10000000.0);

        /// <summary>
        /// Electric power maximal attribute
        /// </summary>
        public static readonly DoubleAttributeDescriptor AttributeElectricPowerMax = new DoubleAttributeDescriptor("faderlampmax", "Electric power maximal", 20.0, 0.0, 10000000.0);

        /// <summary>
        /// Scene definition attribute
        /// </summary>
        public static readonly DaliSceneAttributeDescriptor AttributeSceneDefinition = new DaliSceneAttributeDescriptor("faderscenedefinition", "", new DaliDeviceSceneDefinition());

        /// <summary>
        /// Dimming curve attribute
        /// </summary>
        public static readonly EnumAttributeDescriptor<DaliBallastDimmingCurveType> AttributeDimmingCurve = new EnumAttributeDescriptor<DaliBallastDimmingCurveType>("faderdimmingcurve", "Dimming curve", DaliBallastDimmingCurveType.Logarithmic);

        /// <summary>
        /// Color type attribute
        /// </summary>
        public static readonly EnumAttributeDescriptor<DaliBallastColor> AttributeColorType = new EnumAttributeDescriptor<DaliBallastColor>("fadercolortype", "Color type", DaliBallastColor.Intensity);

        /// <summary>
        /// Color temperature minimal attribute
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeColorTemperatureMin = new IntegerAttributeDescriptor("colortemperaturemin", "Color temperature minimal", 2700, 2000, 19999);

        /// <summary>
        /// Color temperature maximal attribute
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeColorTemperatureMax = new IntegerAttributeDescriptor("colortemperaturemax", "Color temperature maximal", 6000, 2001, 20000);
        #endregion Attributes

        /// <summary>
        /// Static field initialisers run in text order before this body, so every attribute
        /// descriptor and DaliBallastDescriptor already exist when CreateType reads them. Moving
        /// DaliBallast's creation into a field initialiser placed above those fields would pass
        /// nulls into the attribute list.
        /// </summary>
        static DaliBallastType()
        {
            DaliBallast = CreateType("dalidevice", "faderdaliballast", "Ballast", "Example Lighting");

        }

        /// <summary>
        /// Checks if the specified device is a Dali ballast device
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool IsDaliBallastDevice(ISystemDevice device)
        {
            // Throws NullReferenceException if device is null; only a null device Type is handled,
            // and that returns false.
            return IsDaliBallastDeviceType(device.Type);
        }

        /// <summary>
        /// Checks if the specified device type is a Dali ballast device type
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public static bool IsDaliBallastDeviceType(ISystemDeviceType deviceType)
        {
            // Matches only the single instance created in the static constructor; another type
            // object with the same name and class does not count.
            return deviceType != null && ReferenceEquals(deviceType, DaliBallast);
        }

        /// <summary>
        /// Creates a device type of the specified class and with the given name
        /// </summary>
        /// <param name="name">name of the device type</param>
        /// <param name="devClass">device class</param>
        /// <param name="displayText">display text of the device type</param>
        /// <param name="manufacturer">manufacturer of the device type</param>
        /// <returns></returns>
        private static ISystemDeviceType CreateType(string name, string devClass, string displayText, string manufacturer)
        {
            // The list sets which attributes a ballast device carries. A descriptor left out here
            // is not part of the device type even though it is declared as a field above.
            var attrDescriptors = new List<IAttributeDescriptorBase>
                                      {
                                          // add-on attributes
                                          AttributeFadeTime,
                                          AttributeFadeRate,
                                          AttributeMinLevel,
                                          AttributeMaxLevel,
                                          AttributeSystemFailureLevel,
                                          AttributePowerOnLevel,
                                          AttributeElectricPowerLightOff,
                                          AttributeElectricPowerMin,
                                          AttributeElectricPowerMax,
                                          AttributeSceneDefinition,
                                          AttributeDimmingCurve,
                                          AttributeColorType,
                                          AttributeColorTemperatureMin,
                                          AttributeColorTemperatureMax
                                      };
            // Built once per application domain from the static constructor.
            ISystemDeviceType retval = new SystemDeviceType(manufacturer, null, name, null, displayText, false, attrDescriptors, null, 0, devClass);

            // set the device functions
            DaliSystemDeviceTypeConfigurator.Configure(retval, DaliBallastDescriptor.Type, new DaliBallastDeviceFunctionDescriptor());

            // Each call adds a new entry to the shared type collection, so calling it again would
            // register a duplicate ballast type.
            DaliTypes.TypeCollection.Add(retval);

            return retval;
        }
    }

    #region DALI Indicate Event-Args class
    /// <summary>
    /// Event-Args class for DALI Indicate Event
    /// </summary>
    public class DaliDeviceIndicateEventArgs : EventArgs
    {
        /// <summary>
        /// The dali indicate event value.
        /// </summary>
        public readonly UInt32 IndicateValue;
        /// <summary>
        /// The address of the dali device.
        /// </summary>
        public readonly DaliDeviceAddress Address;


        /// <summary>
        /// Constructor for dali device event-args.
        /// </summary>
        /// <param name="indicateValue">The dali indicate event value.</param>
        /// <param name="address">The address of the dali device.</param>
        public DaliDeviceIndicateEventArgs(UInt32 indicateValue, DaliDeviceAddress address)
        {
            IndicateValue = indicateValue;
            Address = address;
        }
    }
    #endregion
    #pragma warning restore 1591
}
