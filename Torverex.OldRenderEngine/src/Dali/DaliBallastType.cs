using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.OldRenderEngine.Internal;
using Torverex.OldRenderEngine.Rendering.Data;
using System;
using System.Collections.Generic;

namespace Torverex.OldRenderEngine.Dali
{
    /// <summary>
    /// Provides the metadata for the Dali ballast device type.
    /// </summary>
    public static class DaliBallastType
    {
        #region Fields

        /// <summary>
        /// The type of device that represents a Dali ballast light.
        /// </summary>
        public static readonly ISystemDeviceType DaliBallast;

        #endregion

        #region Readonly Data types

        #region Identifier (backing values)

        /// <summary>
        /// Gets or sets the fade time identifier to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string IdentifierFadeTime;

        /// <summary>
        /// Gets or sets the fade rate identifier to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string IdentifierFadeRate;

        /// <summary>
        /// Gets or sets the min level identifier to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string IdentifierMinLevel;

        /// <summary>
        /// Gets or sets the max level identifier to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string IdentifierMaxLevel;

        /// <summary>
        /// Gets or sets the system failure level identifier to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string IdentifierSystemFailureLevel;

        /// <summary>
        /// Gets or sets the power on level identifier to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string IdentifierPowerOnLevel;

        /// <summary>
        /// Gets or sets the electric power light off identifier to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string IdentifierElectricPowerLightOff;

        /// <summary>
        /// Gets or sets the electric power min identifier to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string IdentifierElectricPowerMin;

        /// <summary>
        /// Gets or sets the electric power max identifier to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string IdentifierElectricPowerMax;

        /// <summary>
        /// Gets or sets the scene definition identifier to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string IdentifierSceneDefinition;

        /// <summary>
        /// Gets or sets the dimming curve identifier to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string IdentifierDimmingCurve;

        /// <summary>
        /// Gets or sets the ballast color type identifier to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string IdentifierColorType;

        /// <summary>
        /// Gets or sets the color temperature minimum identifier to expose when reading/writing settings
        /// for a ballast.
        /// </summary>
        public static string IdentifierColorTemperatureMin;

        /// <summary>
        /// Gets or sets the color temperature maximum identifier to expose when reading/writing settings
        /// for a ballast.
        /// </summary>
        public static string IdentifierColorTemperatureMax;

        #endregion

        #region Display Text (backing values)

        /// <summary>
        /// Gets or sets the display text of the fade time to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string DisplayTextFadeTime;

        /// <summary>
        /// Gets or sets the display text of the fade rate to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string DisplayTextFadeRate;

        /// <summary>
        /// Gets or sets the display text of the min level to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string DisplayTextMinLevel;

        /// <summary>
        /// Gets or sets the display text of the max level to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string DisplayTextMaxLevel;

        /// <summary>
        /// Gets or sets the display text of the system failure level to expose when reading/writing settings
        /// for a ballast.
        /// </summary>
        public static string DisplayTextSystemFailureLevel;

        /// <summary>
        /// Gets or sets the display text of the power on level to expose when reading/writing settings for a ballast.
        /// </summary>
        public static string DisplayTextPowerOnLevel;

        /// <summary>
        /// Gets or sets the display text of the electric power light off to expose when reading/writing settings
        /// for a ballast.
        /// </summary>
        public static string DisplayTextElectricPowerLightOff;

        /// <summary>
        /// Gets or sets the display text of the electric power min to expose when reading/writing settings
        /// for a ballast.
        /// </summary>
        public static string DisplayTextElectricPowerMin;

        /// <summary>
        /// Gets or sets the display text of the electric power max to expose when reading/writing settings
        /// for a ballast.
        /// </summary>
        public static string DisplayTextElectricPowerMax;

        /// <summary>
        /// Gets or sets the display text of the scene definition to expose when reading/writing settings
        /// for a ballast.
        /// </summary>
        public static string DisplayTextSceneDefinition;

        /// <summary>
        /// Gets or sets the display text of the dimming curve to expose when reading/writing settings
        /// for a ballast.
        /// </summary>
        public static string DisplayTextDimmingCurve;

        /// <summary>
        /// Gets or sets the display text of the ballast color type to expose when reading/writing settings
        /// for a ballast.
        /// </summary>
        public static string DisplayTextColorType;

        /// <summary>
        /// Gets or sets the display text of the color temperature min to expose when reading/writing settings
        /// for a ballast.
        /// </summary>
        public static string DisplayTextColorTemperatureMin;

        /// <summary>
        /// Gets or sets the display text of the color temperature max to expose when reading/writing settings
        /// for a ballast.
        /// </summary>
        public static string DisplayTextColorTemperatureMax;

        #endregion

        #region Attribute Descriptors (backing values)

        /// <summary>
        /// Gets the attribute descriptor for the fade time of a Dali ballast.
        /// </summary>
        public static readonly EnumAttributeDescriptor<DaliBallastFadeTimeType> AttributeFadeTime =
            new EnumAttributeDescriptor<DaliBallastFadeTimeType>(StringTable.Get(10989), StringTable.Get(11008),
                DaliBallastFadeTimeType.Sec0_7);

        /// <summary>
        /// Gets the attribute descriptor for the fade rate of a Dali ballast.
        /// </summary>
        public static readonly EnumAttributeDescriptor<DaliBallastFadeRateType> AttributeFadeRate =
            new EnumAttributeDescriptor<DaliBallastFadeRateType>(StringTable.Get(11053), StringTable.Get(11072),
                DaliBallastFadeRateType.Steps45P3);

        /// <summary>
        /// Gets the attribute descriptor for the min level of a Dali ballast.
        /// </summary>
        public static readonly DoubleAttributeDescriptor AttributeMinLevel = new DoubleAttributeDescriptor(StringTable.Get(11167),
            StringTable.Get(11186), 0.1, 0.1, 100.0);

        /// <summary>
        /// Gets the attribute descriptor for the max level of a Dali ballast.
        /// </summary>
        public static readonly DoubleAttributeDescriptor AttributeMaxLevel = new DoubleAttributeDescriptor(StringTable.Get(11297),
            StringTable.Get(11316), 100.0, 0.1, 100.0);

        /// <summary>
        /// Gets the attribute descriptor for the system failure level of a Dali ballast.
        /// </summary>
        public static readonly DoubleAttributeDescriptor AttributeSystemFailureLevel =
            new DoubleAttributeDescriptor(StringTable.Get(11419), StringTable.Get(11460), 100.0, -1.0, 100.0);

        /// <summary>
        /// Gets the attribute descriptor for the power on level of a Dali ballast.
        /// </summary>
        public static readonly DoubleAttributeDescriptor AttributePowerOnLevel =
            new DoubleAttributeDescriptor(StringTable.Get(11650), StringTable.Get(11679), -1.0, -1.0, 100.0);

        /// <summary>
        /// Gets the attribute descriptor for the electric power light off of a Dali ballast.
        /// </summary>
        public static readonly DoubleAttributeDescriptor AttributeElectricPowerLightOff =
            new DoubleAttributeDescriptor(StringTable.Get(11815), StringTable.Get(11858), 5.0, 0.0, 10000000.0);

        /// <summary>
        /// Gets the attribute descriptor for the electric power min of a Dali ballast.
        /// </summary>
        public static readonly DoubleAttributeDescriptor AttributeElectricPowerMin =
            new DoubleAttributeDescriptor(StringTable.Get(12136), StringTable.Get(12169), 10.0, 0.0, 10000000.0);

        /// <summary>
        /// Gets the attribute descriptor for the electric power max of a Dali ballast.
        /// </summary>
        public static readonly DoubleAttributeDescriptor AttributeElectricPowerMax =
            new DoubleAttributeDescriptor(StringTable.Get(12439), StringTable.Get(12472), 20.0, 0.0, 10000000.0);

        /// <summary>
        /// Gets the attribute descriptor for the scene definition of a Dali ballast.
        /// </summary>
        public static readonly DaliSceneAttributeDescriptor AttributeSceneDefinition =
            new DaliSceneAttributeDescriptor(StringTable.Get(12742), "",
                default(DaliDeviceSceneDefinition));

        /// <summary>
        /// Gets the attribute descriptor for the dimming curve of a Dali ballast.
        /// </summary>
        public static readonly EnumAttributeDescriptor<DaliBallastDimmingCurveType> AttributeDimmingCurve =
            new EnumAttributeDescriptor<DaliBallastDimmingCurveType>(StringTable.Get(12775),
                StringTable.Get(12802), DaliBallastDimmingCurveType.Logarithmic);

        /// <summary>
        /// Gets the attribute descriptor for the color type of a Dali ballast.
        /// </summary>
        public static readonly EnumAttributeDescriptor<DaliBallastColor> AttributeColorType =
            new EnumAttributeDescriptor<DaliBallastColor>(StringTable.Get(13032), StringTable.Get(13053),
                DaliBallastColor.SingleColour);

        /// <summary>
        /// Gets the attribute descriptor for the color temperature min of a Dali ballast.
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeColorTemperatureMin =
            new IntegerAttributeDescriptor(StringTable.Get(13291),
                StringTable.Get(13334), 2700, 2000, 19999);

        /// <summary>
        /// Gets the attribute descriptor for the color temperature max of a Dali ballast.
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeColorTemperatureMax =
            new IntegerAttributeDescriptor(StringTable.Get(13459), StringTable.Get(13502), 6000, 2001,
                20000);

        #endregion

        #endregion

        #region Ctor

        /// <summary>
        /// The device type is created and registered once, when the class is first used, so every
        /// field initialiser above it has already run by then.
        /// </summary>
        static DaliBallastType()
        {
            DaliBallast = CreateDeviceType(StringTable.Get(4211), StringTable.Get(13625), StringTable.Get(10272));
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Determines if the device supplied is a type of Dali ballast.
        /// </summary>
        /// <param name="device">The device to determine the type of.</param>
        /// <returns><c>true</c> if <paramref name="device"/> is a Dali ballast/input type; otherwise <c>false</c>.</returns>
        public static bool IsDaliDevice(ISystemDevice device)
        {
            // A null device gives false rather than an exception.
            return device != null && IsDaliDeviceType(device.Type);
        }

        /// <summary>
        /// Determines if the device supplied is a type of Dali ballast.
        /// </summary>
        /// <param name="deviceType">The device type to determine if its a Dali ballast type.</param>
        /// <returns><c>true</c> if <paramref name="deviceType"/> is a Dali ballast/input device type; otherwise <c>false</c>.</returns>
        public static bool IsDaliDeviceType(ISystemDeviceType deviceType)
        {
            // Counts a type as DALI when it is the ballast type or any DALI input type.
            return IsDaliBallastDeviceType(deviceType) || DaliInputTypes.IsDaliInputDeviceType(deviceType);
        }

        /// <summary>
        /// Determines if the device supplied is a type of Dali ballast.
        /// </summary>
        /// <param name="device">The device to determine the type of.</param>
        /// <returns><c>true</c> if <paramref name="device"/> is a Dali ballast type; otherwise <c>false</c>.</returns>
        public static bool IsDaliBallastDevice(ISystemDevice device)
        {
            // Unlike IsDaliDevice, this throws on a null device.
            return IsDaliBallastDeviceType(device.Type);
        }

        /// <summary>
        /// Determines if the device supplied is a type of Dali ballast.
        /// </summary>
        /// <param name="deviceType">The device type to determine if its a Dali ballast type.</param>
        /// <returns><c>true</c> if <paramref name="deviceType"/> is a Dali ballast device type; otherwise <c>false</c>.</returns>
        public static bool IsDaliBallastDeviceType(ISystemDeviceType deviceType)
        {
            // Reference comparison against the single registered type, so a separately built type
            // with the same identifier does not match.
            return deviceType != null && deviceType == DaliBallast;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Creates the Dali ballast device type with its attributes and device function and registers it.
        /// </summary>
        /// <param name="identifier">The identifier of the device type.</param>
        /// <param name="displayName">The display name of the device type.</param>
        /// <param name="category">The category of the device type.</param>
        /// <returns>The created device type.</returns>
        private static ISystemDeviceType CreateDeviceType(string identifier, string displayName, string category)
        {
            // Fixes the set of attributes a ballast device exposes. Every descriptor here must
            // already be initialised, which the static field order guarantees.
            IReadOnlyCollection<IAttributeDescriptorBase> attributeCollection =
                new List<IAttributeDescriptorBase>
                {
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

            // Creates the ballast type from the attributes above with fixed default arguments.
            ISystemDeviceType deviceType = new DeviceTypeDefinition(category, null, identifier, null, displayName, false,
                attributeCollection, null, 0);

            // Attaches the ballast function so that channels can subscribe to control this device
            // type.
            DeviceTypeInterfaces.AttachInterface(deviceType, DaliTypes.DaliBallastDescriptor.Type,
                new DaliBallastDeviceFunctionDescriptor());

            // Registering in the shared collection makes the type discoverable alongside the other
            // DALI types. It is added once per application domain because the static constructor
            // runs only once.
            DaliTypes.TypeCollection.Add(deviceType);

            return deviceType;
        }

        #endregion
    }
}
