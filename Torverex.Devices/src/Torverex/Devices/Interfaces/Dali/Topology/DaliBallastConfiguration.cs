/*
 * Defines the configuration objects for DALI devices on a line: a shared base for any DALI device,
 * a ballast configuration with dimming, fade, group and colour settings, and an OSM input
 * configuration with no extra settings. Each configuration is built from static property
 * descriptors that its constructor registers on the instance. The base constructor runs first,
 * registering and seeding the name, status, protocol type and system device type before a subclass
 * adds its own properties. Values are written through internal setters or the inherited property
 * machinery. StartSaveConfiguration then pushes each property marked dirty to its target and
 * clears its flag, the base class handling the name and the ballast class sending commands to its
 * live ballast.
 */
using System;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology;
namespace Torverex.Devices.Interfaces.Dali.Topology
{
    // Configuration of a DALI ballast device.
    public class DaliBallastConfiguration : DaliDeviceConfiguration
    {
        // ***********************
        // Property declarations
        // ***********************

        // Does the ballast support 'Dt6' dimming curves?
        public static readonly PropertyDescriptor<bool> BallastSupportsDt6DimmingCurves =
            new PropertyDescriptor<bool>(
                "BallastSupportsDt6DimmingCurves",
                PropertyAccess.ReadWrite,
                false,
                null,
                false);

        // Does the ballast support 'Dt8 Colour Temperature'?
        public static readonly PropertyDescriptor<bool> BallastSupportsDt8ColorTemperature =
            new PropertyDescriptor<bool>(
                "BallastSupportsDt8ColorTemperature",
                PropertyAccess.ReadWrite,
                false,
                null,
                false);

        // Does the ballast support 'Dt8 RGB control'?
        public static readonly PropertyDescriptor<bool> BallastSupportsDt8ColorRgb =
            new PropertyDescriptor<bool>(
                "BallastSupportsDt8ColorRgb",
                PropertyAccess.ReadWrite,
                false,
                null,
                false);

        // Member of DALI groups
        public static readonly PropertyDescriptor<DaliBallastMemberOfGroups> BallastIsMemberOfGroups =
          new PropertyDescriptor<DaliBallastMemberOfGroups>(
            "BallastIsMemberOfGroups",
            PropertyAccess.ReadWrite,
            false,
            null, DaliBallastMemberOfGroups.None);

        // Indicates the 'BallastFadeTime' setting.
        public static readonly PropertyDescriptor<DaliBallastFadeTime> BallastFadeTime =
          new PropertyDescriptor<DaliBallastFadeTime>(
            "BallastFadeTime",
            PropertyAccess.ReadWrite,
            false,
            "DALI Fade Time Setting", DaliBallastFadeTime.FadeTime0P7);

        // Indicates the 'BallastFadeRate' setting.
        public static readonly PropertyDescriptor<DaliBallastFadeRate> BallastFadeRate =
          new PropertyDescriptor<DaliBallastFadeRate>(
            "BallastFadeRate",
            PropertyAccess.ReadWrite,
            false,
            "DALI Fade Rate Setting", DaliBallastFadeRate.FadeRate253);

        // Indicates the 'BallastDimmingCurve' setting.
        public static readonly PropertyDescriptor<DaliBallastDimmingCurveType> BallastDimmingCurve =
          new PropertyDescriptor<DaliBallastDimmingCurveType>(
            "BallastDimmingCurve",
            PropertyAccess.ReadWrite,
            false,
            "DALI Dimming Curve Setting", DaliBallastDimmingCurveType.Logarithmic);

        #region Target Level

        // Indicates the 'BallastTargetLevel' setting.
        public static readonly DoublePropertyDescriptor BallastTargetLevel =
              new DoublePropertyDescriptor(
                "BallastTargetLevel",
                PropertyAccess.ReadWrite,
                false,
                "DALI Target Level Setting (Dimming)",
                0,
                0,
                100);

        // Indicates the 'BallastMinLevel' setting.
        public static readonly DoublePropertyDescriptor BallastMinLevel =
              new DoublePropertyDescriptor(
                "BallastMinLevel",
                PropertyAccess.ReadWrite,
                false,
                "DALI Minimum Level Setting (Dimming)",
                0.1,
                0.1,
                100);

        // Indicates the 'BallastMaxLevel' setting.
        public static readonly DoublePropertyDescriptor BallastMaxLevel =
              new DoublePropertyDescriptor(
                "BallastMaxLevel",
                PropertyAccess.ReadWrite,
                false,
                "DALI Maximum Level Setting (Dimming)",
                100,
                0.1,
                100);

        // Indicates the 'BallastSystemFailureLevel' setting.
        public static readonly DoublePropertyDescriptor BallastSystemFailureLevel =
              new DoublePropertyDescriptor(
                "BallastSystemFailureLevel",
                PropertyAccess.ReadWrite,
                false,
                "DALI System Failure Level Setting (in percent - Set 101 for 'Last Active Level')",
                100,
                -1,
                100);

        // Indicates the 'BallastPowerOnLevel' setting.
        public static readonly DoublePropertyDescriptor BallastPowerOnLevel =
              new DoublePropertyDescriptor(
                "BallastPowerOnLevel",
                PropertyAccess.ReadWrite,
                false,
                "DALI Power on Level Setting (in percent - Set 0 for 'Off'.)",
                -1,
                -1,
                100);

        #endregion Target Level
        #region DT8 (Color) settings

        // Indicates the 'BallastTargetColorTemperature' setting.
        public static readonly IntPropertyDescriptor BallastTargetColorTemperature =
              new IntPropertyDescriptor(
                "BallastTargetColorTemperature",
                PropertyAccess.ReadWrite,
                false,
                "DALI Target Level Setting (Dimming)",
                2000,
                2000,
                20000);

        // Indicates the 'BallastMinColorTemperature' setting.
        public static readonly IntPropertyDescriptor BallastMinColorTemperature =
              new IntPropertyDescriptor(
                "BallastMinColorTemperature",
                PropertyAccess.ReadWrite,
                false,
                "DALI Minimum color temperature",
                2700,
                2000,
                20000);

        // Indicates the 'BallastMaxColorTemperature' setting.
        public static readonly IntPropertyDescriptor BallastMaxColorTemperature =
              new IntPropertyDescriptor(
                "BallastMaxColorTemperature",
                PropertyAccess.ReadWrite,
                false,
                "DALI Maximum color temperaturet",
                6000,
                2000,
                20000);

        // Indicates the 'BallastTargetColorHue' setting.
        public static readonly DoublePropertyDescriptor BallastTargetColorHue =
              new DoublePropertyDescriptor(
                "BallastTargetColorHue",
                PropertyAccess.ReadWrite,
                false,
                "DALI Target Hue Setting (RGB)",
                0,
                0,
                360);

        // Indicates the 'BallastTargetColorSaturation' setting.
        public static readonly DoublePropertyDescriptor BallastTargetColorSaturation =
              new DoublePropertyDescriptor(
                "BallastTargetColorSaturation",
                PropertyAccess.ReadWrite,
                false,
                "DALI Target Saturation Setting (RGB)",
                0,
                0,
                360);

        #endregion DT8 (Color) settings
        #region Constructor and type-specific properties

        // The ballast device owning this configuration.
        private readonly ILiveDaliBallast m_daliOwner;

        // Constructor.
        internal DaliBallastConfiguration(ILiveDaliBallast daliBallast, string deviceIdentifier, StringPropertyDescriptor deviceNameProperty) :
          base(daliBallast, DaliProtocolType.DaliStandard, deviceIdentifier, deviceNameProperty)
        {
            // The base constructor only reads the device's type name and keeps no reference, so
            // this typed field is the one StartSaveConfiguration later sends DALI commands
            // through.
            m_daliOwner = daliBallast;

            // The capability flags come first. The static descriptors are shared by every ballast
            // configuration, so each must be registered on this instance before the setters or
            // StartSaveConfiguration use it. The base constructor has already registered the name,
            // status, type and system device type, because it runs before this body.
            RegisterProperty(BallastSupportsDt6DimmingCurves);
            RegisterProperty(BallastSupportsDt8ColorRgb);
            RegisterProperty(BallastSupportsDt8ColorTemperature);

            // Group membership, fade time, fade rate and dimming curve, each backed by an
            // enum-typed descriptor.
            RegisterProperty(BallastIsMemberOfGroups);
            RegisterProperty(BallastFadeTime);
            RegisterProperty(BallastFadeRate);
            RegisterProperty(BallastDimmingCurve);

            // The level settings, held as doubles; the descriptor texts describe them as dimming
            // percentages.
            RegisterProperty(BallastTargetLevel);
            RegisterProperty(BallastMinLevel);
            RegisterProperty(BallastMaxLevel);
            RegisterProperty(BallastSystemFailureLevel);
            RegisterProperty(BallastPowerOnLevel);

            // The colour settings: colour temperatures as integers, and hue and saturation as
            // doubles.
            RegisterProperty(BallastTargetColorTemperature);
            RegisterProperty(BallastMinColorTemperature);
            RegisterProperty(BallastMaxColorTemperature);
            RegisterProperty(BallastTargetColorHue);
            RegisterProperty(BallastTargetColorSaturation);
        }

        #endregion Constructor and type-specific properties

        #region Base class overridden methods

        /// <summary>
        /// Saves the base properties, then sends every dirty ballast setting to the live ballast device
        /// and clears its dirty flag.
        /// </summary>
        public override void StartSaveConfiguration()
        {
            // Save the fundamental properties.
            base.StartSaveConfiguration();

            // Get the typed device BallastDevice to write the configuration back into.
            ILiveDaliBallast ballastDevice = m_daliOwner;
            // Only a live ballast can receive DALI commands; without one this returns here with
            // every ballast setting left dirty.
            if (ballastDevice == null)
            {
                // Returning here comes after base.StartSaveConfiguration, so a dirty name has
                // already been written and cleared even when no ballast is attached.
                return;
            }

            // Every block below follows the same pattern: it sends only when the property is
            // dirty, and clears the flag after the send returns. If a send throws, that flag stays
            // set and the blocks after it are skipped for this call. A later save therefore
            // re-sends the failed setting and everything after it that is still dirty.
            if (IsPropertyDirty(BallastIsMemberOfGroups))
            {
                // The enum value read from the configuration is passed to the ballast's group
                // command as it stands.
                ballastDevice.SendDaliSetBallastIsMemberOfGroupCommand(
                    GetPropertyValue(BallastIsMemberOfGroups));
                // The flag is cleared only after the command call returns, so a clean property
                // means its last value was handed to the ballast.
                SetIsPropertyDirty(BallastIsMemberOfGroups, false);
            }

            // The fade time goes before the fade rate; the order of these blocks is the order in
            // which commands reach the ballast within one save.
            if (IsPropertyDirty(BallastFadeTime))
            {
                ballastDevice.SendDaliSetBallastFadeTimeCommand(GetPropertyValue(BallastFadeTime));
                SetIsPropertyDirty(BallastFadeTime, false);
            }

            // The fade rate is sent only if changed, independently of whether the fade time was
            // dirty.
            if (IsPropertyDirty(BallastFadeRate))
            {
                ballastDevice.SendDaliSetBallastFadeRateCommand(GetPropertyValue(BallastFadeRate));
                SetIsPropertyDirty(BallastFadeRate, false);
            }

            // The dimming curve is sent before any level, so within one save new levels follow a
            // curve change.
            if (IsPropertyDirty(BallastDimmingCurve))
            {
                ballastDevice.SendDaliSetBallastDimmingCurveCommand(GetPropertyValue(BallastDimmingCurve));
                SetIsPropertyDirty(BallastDimmingCurve, false);
            }

            // The target level is passed as the double percentage held by the configuration, for
            // example 50.0 for half output.
            if (IsPropertyDirty(BallastTargetLevel))
            {
                ballastDevice.SendDaliSetBallastTargetLevelCommand(GetPropertyValue(BallastTargetLevel));
                SetIsPropertyDirty(BallastTargetLevel, false);
            }

            // The minimum level is sent before the maximum. Both are independent properties, and
            // nothing here checks one against the other.
            if (IsPropertyDirty(BallastMinLevel))
            {
                ballastDevice.SendDaliSetBallastMinLevelCommand(GetPropertyValue(BallastMinLevel));
                SetIsPropertyDirty(BallastMinLevel, false);
            }

            // The maximum level has its own dirty flag, so changing only it sends just this one
            // command.
            if (IsPropertyDirty(BallastMaxLevel))
            {
                ballastDevice.SendDaliSetBallastMaxLevelCommand(GetPropertyValue(BallastMaxLevel));
                SetIsPropertyDirty(BallastMaxLevel, false);
            }

            // The power-on level is sent before the system failure level, although registration
            // lists them the other way round; only this sequence decides the command order.
            if (IsPropertyDirty(BallastPowerOnLevel))
            {
                ballastDevice.SendDaliSetBallastPowerOnLevelCommand(GetPropertyValue(BallastPowerOnLevel));
                SetIsPropertyDirty(BallastPowerOnLevel, false);
            }

            // The system failure level is passed to its command exactly as stored.
            if (IsPropertyDirty(BallastSystemFailureLevel))
            {
                ballastDevice.SendDaliSetBallastSystemFailureLevelCommand(
                  GetPropertyValue(BallastSystemFailureLevel));
                SetIsPropertyDirty(BallastSystemFailureLevel, false);
            }

            // Unlike the other blocks, this assigns a property on the live ballast rather than
            // calling a Send method.
            if (IsPropertyDirty(BallastSupportsDt6DimmingCurves))
            {
                // Only the DT6 capability flag is pushed to the ballast during a save; the two DT8
                // capability flags are not written back here.
                ballastDevice.IsDt6DimmingCurveSupport = GetPropertyValue(BallastSupportsDt6DimmingCurves);
                // Clearing the flag stops the same flag value from being assigned again on the
                // next save.
                SetIsPropertyDirty(BallastSupportsDt6DimmingCurves, false);
            }

            // DT8 (COLOR) SETTINGS

            if (IsPropertyDirty(BallastTargetColorTemperature))
            {
                // The colour temperature commands take the integer values from the
                // IntPropertyDescriptor-backed settings; the target is sent before the minimum and
                // maximum.
                ballastDevice.SendDaliSetBallastTargetColorTemperature(
                  GetPropertyValue(BallastTargetColorTemperature));
                SetIsPropertyDirty(BallastTargetColorTemperature, false);
            }

            if (IsPropertyDirty(BallastMinColorTemperature))
            {
                // The minimum colour temperature is sent as stored, for example 2700 if it holds
                // the value its descriptor was declared with.
                ballastDevice.SendDaliSetBallastMinColorTemperature(
                  GetPropertyValue(BallastMinColorTemperature));
                SetIsPropertyDirty(BallastMinColorTemperature, false);
            }

            if (IsPropertyDirty(BallastMaxColorTemperature))
            {
                // This is the last command of the save; anything still dirty after this point,
                // such as hue or saturation, is left untouched by this method.
                ballastDevice.SendDaliSetBallastMaxColorTemperature(
                  GetPropertyValue(BallastMaxColorTemperature));
                SetIsPropertyDirty(BallastMaxColorTemperature, false);
            }
        }

        #endregion Base class overridden methods

        #region Configuration property setting internal methods

        /// <summary>
        /// Each internal setter writes one registered property through SetPropertyValueInternal.
        /// Being internal, they can only be called from code in this assembly.
        /// </summary>
        internal void SetIsDaliDt6DimmingCurveSupport(bool value)
        {
            SetPropertyValueInternal(BallastSupportsDt6DimmingCurves, value);
        }

        /// <summary>
        /// The DT8 colour temperature capability flag is only stored in the configuration by this
        /// setter; StartSaveConfiguration does not send it anywhere.
        /// </summary>
        internal void SetIsDaliDt8ColorTemperatureSupport(bool value)
        {
            SetPropertyValueInternal(BallastSupportsDt8ColorTemperature, value);
        }

        /// <summary>
        /// This sets the DT8 RGB capability flag in the same way as the colour temperature flag
        /// above.
        /// </summary>
        internal void SetIsDaliDt8ColorRgbSupport(bool value)
        {
            SetPropertyValueInternal(BallastSupportsDt8ColorRgb, value);
        }

        /// <summary>
        /// The group membership enum value is stored as given, with no change or check in this
        /// method.
        /// </summary>
        internal void SetBallastIsMemberOfGroups(DaliBallastMemberOfGroups value)
        {
            SetPropertyValueInternal(BallastIsMemberOfGroups, value);
        }

        /// <summary>
        /// This stores a fade time enum value and does nothing else.
        /// </summary>
        internal void SetBallastFadeTime(DaliBallastFadeTime value)
        {
            SetPropertyValueInternal(BallastFadeTime, value);
        }

        internal void SetBallastFadeRate(DaliBallastFadeRate value)
        {
            SetPropertyValueInternal(BallastFadeRate, value);
        }

        /// <summary>
        /// The value is stored as given; any range check is left to the configuration base class
        /// and the descriptor's declared limits.
        /// </summary>
        internal void SetBallastTargetLevel(double value)
        {
            SetPropertyValueInternal(BallastTargetLevel, value);
        }

        internal void SetBallastMinLevel(double value)
        {
            SetPropertyValueInternal(BallastMinLevel, value);
        }

        internal void SetBallastMaxLevel(double value)
        {
            SetPropertyValueInternal(BallastMaxLevel, value);
        }

        /// <summary>
        /// The power-on and system failure setters take doubles, like the other level setters.
        /// </summary>
        internal void SetBallastPowerOnLevel(double value)
        {
            SetPropertyValueInternal(BallastPowerOnLevel, value);
        }

        internal void SetBallastSystemFailureLevel(double value)
        {
            SetPropertyValueInternal(BallastSystemFailureLevel, value);
        }

        /// <summary>
        /// The dimming curve value is stored through the same internal path as the fade settings.
        /// </summary>
        internal void SetBallastDimmingCurve(DaliBallastDimmingCurveType value)
        {
            SetPropertyValueInternal(BallastDimmingCurve, value);
        }

        /// <summary>
        /// The colour temperature setters take ints, matching their IntPropertyDescriptor fields.
        /// </summary>
        internal void SetBallastTargetColorTemperature(int value)
        {
            SetPropertyValueInternal(BallastTargetColorTemperature, value);
        }

        internal void SetBallastMinColorTemperature(int value)
        {
            SetPropertyValueInternal(BallastMinColorTemperature, value);
        }

        internal void SetBallastMaxColorTemperature(int value)
        {
            SetPropertyValueInternal(BallastMaxColorTemperature, value);
        }

        #endregion Configuration property setting internal methods
    }
}
namespace Torverex.Devices.Interfaces.Dali.Topology
{
    // Base class for any DALI device configuration.
    public abstract class DaliDeviceConfiguration : DeviceConfiguration
    {
        // **********************
        // Property declarations
        // **********************

        public static readonly PropertyDescriptor<string> DeviceStatus =
          new PropertyDescriptor<string>(
            "DaliLineDeviceStatus",
            PropertyAccess.ReadOnly,
            false,
            "Current system DALI device status description", null);


        /// <summary>
        /// The constructor seeds this from the protocol type each subclass passes: DaliStandard for
        /// the ballast and SyrovioInput for the OSM input.
        /// </summary>
        public static readonly PropertyDescriptor<DaliProtocolType> DeviceType =
          new PropertyDescriptor<DaliProtocolType>(
            "DaliLineDeviceType",
            PropertyAccess.ReadOnly,
            false,
            string.Empty,
            DaliProtocolType.None);

        /// <summary>
        /// This is the status text every DALI configuration starts with, until SetDeviceStatus
        /// replaces it.
        /// </summary>
        public static readonly string DefaultDeviceStatusText = "Uninitialised";

        // Indicates the 'SystemDeviceType' for a DALI device.
        public static readonly PropertyDescriptor<string> SystemDeviceType =
          new PropertyDescriptor<string>(
            "SystemDeviceType",
            PropertyAccess.ReadOnly,
            false,
            string.Empty,
            null);

        // Constructor.
        internal DaliDeviceConfiguration(ILiveDaliDevice deviceTypeElement, DaliProtocolType type, string identifier, StringPropertyDescriptor nameProperty) : base(nameProperty)
        {
            // NameProperty is the descriptor handed to the base DeviceConfiguration constructor.
            // It is registered here, with the other three common properties, before any value is
            // set on them.
            RegisterProperty(NameProperty);
            RegisterProperty(DeviceStatus);
            RegisterProperty(DeviceType);
            RegisterProperty(SystemDeviceType);

            // The protocol type is fixed at construction; DeviceType is declared ReadOnly and no
            // setter for it appears in these classes.
            SetPropertyValueInternal(DeviceType, type);
            // The name starts out as the device identifier. An identifier "A3" therefore gives the
            // name "A3" until it is changed.
            SetPropertyValueInternal(NameProperty, identifier);
            // The status starts as DefaultDeviceStatusText, so a newly built configuration reports
            // that text until SetDeviceStatus is called.
            SetPropertyValueInternal(DeviceStatus, DefaultDeviceStatusText);
            // Stores the name of the element's type as text. deviceTypeElement must not be null.
            SetPropertyValueInternal(SystemDeviceType, deviceTypeElement.Type.Name);
        }

        // Gets or sets the cached SystemDevice wrapping this DaliDeviceConfiguration.
        internal SystemDevice Device { get; set; }

        /// <summary>
        /// Writes a changed 'Name' property back to the cached system device and clears its dirty flag.
        /// </summary>
        public override void StartSaveConfiguration()
        {
            // Ensure that the system device is bang up to date.
            if (IsPropertyDirty(NameProperty))
            {
                // Device is set from outside the constructor and may still be null; in that case
                // the name change is not applied to any system device.
                if (Device != null)
                {
                    // The cached system device's Name takes the configuration's current name
                    // value.
                    Device.Name = GetPropertyValue(NameProperty);
                }
                // The flag is cleared whether or not a Device was present, so a rename made while
                // Device is null is not pushed later.
                SetIsPropertyDirty(NameProperty, false);
            }
        }

        // Sets the value of the 'DeviceStatus' property for this configuration.
        internal void SetDeviceStatus(string value)
        {
            // DeviceStatus is declared ReadOnly, and this internal method is the path in these
            // classes that replaces the initial status text.
            SetPropertyValueInternal(DeviceStatus, value);
        }
    }
}
namespace Torverex.Devices.Interfaces.Dali.Topology
{
    // Configuration of a DALI OSM input device.
    public class DaliOsmInputConfiguration : DaliDeviceConfiguration
    {
        #region Constructor and type-specific properties

        // The OSM input device owning this configuration.
        private readonly ILiveDaliInput m_daliOwner;

        // Constructor.
        internal DaliOsmInputConfiguration(ILiveDaliInput daliDevice, string deviceIdentifier, StringPropertyDescriptor deviceNameProperty) : base(daliDevice, DaliProtocolType.SyrovioInput, deviceIdentifier, deviceNameProperty)
        {
            // The typed input is kept here; the base constructor uses the device only to read its
            // type name, with the protocol fixed as SyrovioInput.
            m_daliOwner = daliDevice;
        }

        #endregion Constructor and type-specific properties
    }
}
