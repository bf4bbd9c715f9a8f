using System.Collections.Generic;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Interfaces.Dali
{
  /// <devdoc>
  /// <para>Types for DALI devices.</para>
  /// </devdoc>
  public static class DaliOsmInputTypes
  {
    /// <devdoc>
    /// <para>Invalid input device type.</para>
    /// </devdoc>
    public static readonly ISystemDeviceType DaliInvalidInput;

    /// <devdoc>
    /// <para>Light sensor device type.</para>
    /// </devdoc>
    public static readonly ISystemDeviceType DaliLightSensor;

    /// <devdoc>
    /// <para>Pir device type.</para>
    /// </devdoc>
    public static readonly ISystemDeviceType DaliPir;

    /// <devdoc>
    /// <para>Button device type.</para>
    /// </devdoc>
    public static readonly ISystemDeviceType DaliButton;

    /// <devdoc>
    /// <para>Identifier for invalid input device type.</para>
    /// </devdoc>
    public static readonly string IdentifierDaliInvalidInput;

    /// <devdoc>
    /// <para>Identifier for light sensor device type.</para>
    /// </devdoc>
    public static readonly string IdentifierDaliLightSensor;

    /// <devdoc>
    /// <para>Identifier for pir device type.</para>
    /// </devdoc>
    public static readonly string IdentifierDaliPir;

    /// <devdoc>
    /// <para>Identifier for Button device type.</para>
    /// </devdoc>
    public static readonly string IdentifierDaliButton;

    /// <devdoc>
    /// <para>Identifier for attribute identifying if input is plug and play.</para>
    /// </devdoc>
    public static string IdentifierInpIsPlugAndPlay;

    /// <devdoc>
    /// <para>Identifier for attribute identifying short button press.</para>
    /// </devdoc>
    public static string IdentifierBtnShortPress;

    /// <devdoc>
    /// <para>Identifier for attribute identifying long button press.</para>
    /// </devdoc>
    public static string IdentifierBtnLongPress;

    /// <devdoc>
    /// <para>Identifier for attribute identifying double button press.</para>
    /// </devdoc>
    public static string IdentifierBtnDoublePress;

    /// <devdoc>
    /// <para>Identifier for attribute identifying button switch.</para>
    /// </devdoc>
    public static string IdentifierBtnSwitch;

    /// <devdoc>
    /// <para>Identifier for attribute identifying the minimum pir block time.</para>
    /// </devdoc>
    public static string IdentifierPirBlockTimeMin;

    /// <devdoc>
    /// <para>Identifier for attribute identifying the maximum pir block time.</para>
    /// </devdoc>
    public static string IdentifierPirBlockTimeMax;

    /// <devdoc>
    /// <para>Identifier for attribute identifying the minimum lux value.</para>
    /// </devdoc>
    public static string IdentifierLsLuxMin;

    /// <devdoc>
    /// <para>Identifier for attribute identifying the maximum lux value.</para>
    /// </devdoc>
    public static string IdentifierLsLuxMax;

    /// <devdoc>
    /// <para>Identifier for attribute identifying the lux change value.</para>
    /// </devdoc>
    public static string IdentifierLsDelta;

    /// <devdoc>
    /// <para>Identifier for attribute identifying the lux send time min value.</para>
    /// </devdoc>
    public static string IdentifierLsSendTimeMin;

    /// <devdoc>
    /// <para>Identifier for attribute identifying the lux send time max value.</para>
    /// </devdoc>
    public static string IdentifierLsSendTimeMax;

    /// <devdoc>
    /// <para>Identifier for attribute identifying high resolution sensor.</para>
    /// </devdoc>
    public static string IdentifierLsHighResolution;

    /// <devdoc>
    /// <para>Display text for attribute identifying if input is plug and play.</para>
    /// </devdoc>
    public static string DisplayTextInpIsPlugAndPlay;

    /// <devdoc>
    /// <para>Display text for attribute identifying short button press.</para>
    /// </devdoc>
    public static string DisplayTextBtnShortPress;

    /// <devdoc>
    /// <para>Display text for attribute identifying long button press.</para>
    /// </devdoc>
    public static string DisplayTextBtnLongPress;

    /// <devdoc>
    /// <para>Display text for attribute identifying double button press.</para>
    /// </devdoc>
    public static string DisplayTextBtnDoublePress;

    /// <devdoc>
    /// <para>Display text for attribute identifying button switch.</para>
    /// </devdoc>
    public static string DisplayTextBtnSwitch;

    /// <devdoc>
    /// <para>Display text for attribute identifying the minimum pir block time.</para>
    /// </devdoc>
    public static string DisplayTextPirBlockTimeMin;

    /// <devdoc>
    /// <para>Display text for attribute identifying the maximum pir block time.</para>
    /// </devdoc>
    public static string DisplayTextPirBlockTimeMax;

    /// <devdoc>
    /// <para>Display text for attribute identifying the minimum lux value.</para>
    /// </devdoc>
    public static string DisplayTextLsLuxMin;

    /// <devdoc>
    /// <para>Display text for attribute identifying the maximum lux value.</para>
    /// </devdoc>
    public static string DisplayTextLsLuxMax;

    /// <devdoc>
    /// <para>Display text for attribute identifying the lux change value.</para>
    /// </devdoc>
    public static string DisplayTextLsDelta;

    /// <devdoc>
    /// <para>Display text for attribute identifying the lux send time min value.</para>
    /// </devdoc>
    public static string DisplayTextLsSendTimeMin;

    /// <devdoc>
    /// <para>Display text for attribute identifying the lux send time max value.</para>
    /// </devdoc>
    public static string DisplayTextLsSendTimeMax;

    /// <devdoc>
    /// <para>Display text for attribute identifying high resolution sensor.</para>
    /// </devdoc>
    public static string DisplayTextLsHighResolution;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying if input is plug and play.</para>
    /// </devdoc>
    public static readonly BoolAttributeDescriptor AttributeInpIsPlugAndPlay;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying short button press.</para>
    /// </devdoc>
    public static readonly BoolAttributeDescriptor AttributeBtnShortPress;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying long button press.</para>
    /// </devdoc>
    public static readonly BoolAttributeDescriptor AttributeBtnLongPress;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying double button press.</para>
    /// </devdoc>
    public static readonly BoolAttributeDescriptor AttributeBtnDoublePress;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying button switch.</para>
    /// </devdoc>
    public static readonly BoolAttributeDescriptor AttributeBtnSwitch;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying the minimum pir block time.</para>
    /// </devdoc>
    public static readonly IntegerAttributeDescriptor AttributePirBlockTimeMin;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying the maximum pir block time.</para>
    /// </devdoc>
    public static readonly IntegerAttributeDescriptor AttributePirBlockTimeMax;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying the minimum lux value.</para>
    /// </devdoc>
    public static readonly IntegerAttributeDescriptor AttributeLsLuxMin;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying the maximum lux value.</para>
    /// </devdoc>
    public static readonly IntegerAttributeDescriptor AttributeLsLuxMax;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying the lux change value.</para>
    /// </devdoc>
    public static readonly IntegerAttributeDescriptor AttributeLsDelta;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying the lux send time min value.</para>
    /// </devdoc>
    public static readonly DoubleAttributeDescriptor AttributeLsSendTimeMin;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying the lux send time max value.</para>
    /// </devdoc>
    public static readonly IntegerAttributeDescriptor AttributeLsSendTimeMax;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying high resolution sensor.</para>
    /// </devdoc>
    public static readonly BoolAttributeDescriptor AttributeLsHighResolution;

    /// <summary>
    /// Static constructor that builds the shared attribute descriptors first and only then the four
    /// device types. Create reads these descriptor fields when it assembles each type's attribute
    /// list, so they must be assigned before any Create call.
    /// </summary>
    static DaliOsmInputTypes()
    {
      // The four type identifiers must be set before the Create calls below, because Create picks
      // each type's attribute list by comparing the passed identifier against these fields.
      IdentifierDaliInvalidInput = "ECD2CBB4-07E9-11E8-BA89-0ED5F89F718B";
      IdentifierDaliLightSensor = "ECD2CDE6-07E9-11E8-BA89-0ED5F89F718B";
      IdentifierDaliPir = "ECD2CED7-07E9-11E8-BA89-0ED5F89F718B";
      IdentifierDaliButton = "ECD2D03C-07E9-11E8-BA89-0ED5F89F718B";

      // Attribute identifiers, matching the identifiers passed to the descriptors below.
      IdentifierInpIsPlugAndPlay = "216A7C28-5D2D-44FA-ADBC-2F742755C457";
      IdentifierBtnShortPress = "ECD2DC5E-07E9-11E8-BA89-0ED5F89F718B";
      IdentifierBtnLongPress = "ECD2DCF0-07E9-11E8-BA89-0ED5F89F718B";
      IdentifierBtnDoublePress = "ECD2DDA6-07E9-11E8-BA89-0ED5F89F718B";
      IdentifierBtnSwitch = "ECD2DE43-07E9-11E8-BA89-0ED5F89F718B";
      IdentifierPirBlockTimeMin = "ECD2E2C0-07E9-11E8-BA89-0ED5F89F718B";
      IdentifierPirBlockTimeMax = "ECD2E2DD-07E9-11E8-BA89-0ED5F89F718B";
      IdentifierLsLuxMin = "ECD2E3C5-07E9-11E8-BA89-0ED5F89F718B";
      IdentifierLsLuxMax = "ECD2E4AA-07E9-11E8-BA89-0ED5F89F718B";
      IdentifierLsDelta = "ECD2E57E-07E9-11E8-BA89-0ED5F89F718B";
      IdentifierLsSendTimeMin = "ECD2E6E7-07E9-11E8-BA89-0ED5F89F718B";
      IdentifierLsSendTimeMax = "ECD2E7E0-07E9-11E8-BA89-0ED5F89F718B";
      IdentifierLsHighResolution = "DF1EF012-80CB-4C55-886E-B532626209C6";

      // Display texts, which the descriptors below copy, so they must be set first.
      DisplayTextInpIsPlugAndPlay = "Hot-Pluggable";
      DisplayTextBtnShortPress = "Short Press";
      DisplayTextBtnLongPress = "Long Press";
      DisplayTextBtnDoublePress = "Double Press";
      DisplayTextBtnSwitch = "Button as Switch";
      DisplayTextPirBlockTimeMin = "Minimum Block Time";
      DisplayTextPirBlockTimeMax = "Maximum Block Time";
      DisplayTextLsLuxMin = "Minimum Lux";
      DisplayTextLsLuxMax = "Maximum Lux";
      DisplayTextLsDelta = "Percentage Change";
      DisplayTextLsSendTimeMin = "Sampling Time";
      DisplayTextLsSendTimeMax = "Forced Sampling Time";
      DisplayTextLsHighResolution = "Increased Range";

      // The plug-and-play flag is the one attribute shared by button, PIR and light sensor types,
      // so a single descriptor instance appears in all three lists.
      AttributeInpIsPlugAndPlay =
        new BoolAttributeDescriptor("216A7C28-5D2D-44FA-ADBC-2F742755C457",
                                    DisplayTextInpIsPlugAndPlay,
                                    true);

      // Button event flags: short, long and double press default to true, and switch behaviour
      // defaults to false.
      AttributeBtnShortPress =
        new BoolAttributeDescriptor("ECD2DC5E-07E9-11E8-BA89-0ED5F89F718B",
                                    DisplayTextBtnShortPress,
                                    true);

      AttributeBtnLongPress =
        new BoolAttributeDescriptor("ECD2DCF0-07E9-11E8-BA89-0ED5F89F718B",
                                    DisplayTextBtnLongPress,
                                    true);

      AttributeBtnDoublePress =
        new BoolAttributeDescriptor("ECD2DDA6-07E9-11E8-BA89-0ED5F89F718B",
                                    DisplayTextBtnDoublePress,
                                    true);

      // Unlike the three press flags above, this flag starts out false.
      AttributeBtnSwitch =
        new BoolAttributeDescriptor("ECD2DE43-07E9-11E8-BA89-0ED5F89F718B",
                                    DisplayTextBtnSwitch,
                                    false);

      // The three numbers are the default, the lower bound and the upper bound. The minimum block
      // time defaults to 10 within 1..255, so zero is not allowed here.
      AttributePirBlockTimeMin =
        new IntegerAttributeDescriptor("ECD2E2C0-07E9-11E8-BA89-0ED5F89F718B",
                                       DisplayTextPirBlockTimeMin,
                                       10,
                                       1,
                                       255);

      // The maximum block time has the same default of 10 as the minimum, but its lower bound is 0
      // instead of 1. The descriptors do not enforce that the minimum stays at or below the
      // maximum.
      AttributePirBlockTimeMax =
        new IntegerAttributeDescriptor("ECD2E2DD-07E9-11E8-BA89-0ED5F89F718B",
                                       DisplayTextPirBlockTimeMax,
                                       10,
                                       0,
                                       255);

      // Lux minimum defaults to 0, with no upper bound beyond int.MaxValue.
      AttributeLsLuxMin =
        new IntegerAttributeDescriptor("ECD2E3C5-07E9-11E8-BA89-0ED5F89F718B",
                                       DisplayTextLsLuxMin,
                                       0,
                                       0,
                                       int.MaxValue);

      // Lux maximum defaults to 800 and must be at least 1. Nothing here checks it against the lux
      // minimum.
      AttributeLsLuxMax =
        new IntegerAttributeDescriptor("ECD2E4AA-07E9-11E8-BA89-0ED5F89F718B",
                                       DisplayTextLsLuxMax,
                                       800,
                                       1,
                                       int.MaxValue);

      // The lux change defaults to its own lower bound of 3, within 3..24.
      AttributeLsDelta =
        new IntegerAttributeDescriptor("ECD2E57E-07E9-11E8-BA89-0ED5F89F718B",
                                       DisplayTextLsDelta,
                                       3,
                                       3,
                                       24);

      // This is the only double among the light-sensor settings, so fractional values up to 15.75
      // are accepted. The paired maximum send time below is an integer.
      AttributeLsSendTimeMin =
        new DoubleAttributeDescriptor("ECD2E6E7-07E9-11E8-BA89-0ED5F89F718B",
                                      DisplayTextLsSendTimeMin,
                                      0.0,
                                      0,
                                      15.75);

      // The maximum send time is an integer in 0..155 that defaults to 0.
      AttributeLsSendTimeMax =
        new IntegerAttributeDescriptor("ECD2E7E0-07E9-11E8-BA89-0ED5F89F718B",
                                       DisplayTextLsSendTimeMax,
                                       0,
                                       0,
                                       155);

      // The high-resolution flag is off by default and is listed only for the light sensor type.
      AttributeLsHighResolution =
        new BoolAttributeDescriptor("DF1EF012-80CB-4C55-886E-B532626209C6",
                                    DisplayTextLsHighResolution,
                                    false);

      // The invalid type gets no attribute list, because Create matches none of the three
      // identifiers for it and passes a null list to SystemDeviceType.
      DaliInvalidInput =
        Create("ECD2BE2D-07E9-11E8-BA89-0ED5F89F718B",
               "Torverex.Devices.Interfaces.Dali.DaliInvalidInputType",
               IdentifierDaliInvalidInput,
               "Invalid");

      // Every OSM input type is created with "Invalid" in the manufacturer position.
      DaliLightSensor =
        Create("ECD2CB53-07E9-11E8-BA89-0ED5F89F718B",
               "Torverex.Devices.Interfaces.Dali.DaliInputLightSensorType",
               IdentifierDaliLightSensor,
               "Invalid");

      DaliPir =
        Create("ECD2CC43-07E9-11E8-BA89-0ED5F89F718B",
               "Torverex.Devices.Interfaces.Dali.DaliInputPirType",
               IdentifierDaliPir,
               "Invalid");

      DaliButton =
        Create("ECD2CCDA-07E9-11E8-BA89-0ED5F89F718B",
               "Torverex.Devices.Interfaces.Dali.DaliInputButtonType",
               IdentifierDaliButton,
               "Invalid");

    }

    /// <summary>
    /// Builds one OSM input device type, links it to the DALI input bus interface and registers it
    /// in the shared DALI type collection. The attribute list is chosen by identifier and stays
    /// null for any identifier other than button, PIR or light sensor.
    /// </summary>
    private static ISystemDeviceType Create(string name, string suggestedName,
                                            string identifier, string manufacturer) {
      // Stays null unless one of the branches below matches.
      List<AttributeDescriptorBase> attributes = null;

      // Populate structures
      if (identifier == IdentifierDaliButton) {
        // Button attributes in the order: plug and play, short, long and double press, switch.
        attributes = new List<AttributeDescriptorBase>() {
          AttributeInpIsPlugAndPlay, AttributeBtnShortPress,
          AttributeBtnLongPress, AttributeBtnDoublePress,
          AttributeBtnSwitch
        };
      } else if (identifier == IdentifierDaliPir) {
        // PIR attributes: plug and play plus the minimum and maximum block times.
        attributes = new List<AttributeDescriptorBase>() {
          AttributeInpIsPlugAndPlay, AttributePirBlockTimeMin,
          AttributePirBlockTimeMax
        };
      } else if (identifier == IdentifierDaliLightSensor) {
        // Light sensor attributes: plug and play, lux range, lux change, both send times and high
        // resolution.
        attributes = new List<AttributeDescriptorBase>() {
          AttributeInpIsPlugAndPlay, AttributeLsLuxMin,
          AttributeLsLuxMax, AttributeLsDelta,
          AttributeLsSendTimeMin, AttributeLsSendTimeMax,
          AttributeLsHighResolution
        };
      }

      // The identifier given here is the same value compared above, so the attribute selection and
      // the type identity cannot drift apart.
      ISystemDeviceType result =
        new SystemDeviceType(manufacturer, null, name, null,
                             identifier, false, attributes, null, 0, suggestedName);

      // The function set configuration is built for its effect on the new type. The local variable
      // is never read afterwards.
      var fs = new Torverex.Devices.Configuration.SystemDeviceTypeFunctionSetConfiguration<ISystemDeviceType>(result, DaliOsmInputDeviceFunctionDescriptor.Type,
                                                                                                           null);
      // Registration makes the type visible through DaliTypes.TypeCollection. Each call adds one
      // entry, and it runs only once per type because the static constructor runs once.
      DaliTypes.TypeCollection.Add(result);

      return result;
    }

    /// <devdoc>
    /// <para>Whether device is a DALI OSM input device.</para>
    /// </devdoc>
    public static bool IsDaliOsmInputDevice(ISystemDevice device) {
      // A null device gives false rather than throwing.
      return (device != null && IsDaliOsmInputDeviceType(device.Type));
    }

    /// <devdoc>
    /// <para>Whether device type is a DALI OSM input device.</para>
    /// </devdoc>
    public static bool IsDaliOsmInputDeviceType(ISystemDeviceType deviceType) {
      // Comparison is by reference against the four singleton instances, so a type object built
      // elsewhere with the same identifier does not match.
      return (deviceType != null && (
          deviceType == DaliButton ||
          deviceType == DaliLightSensor ||
          deviceType == DaliPir ||
          deviceType == DaliInvalidInput));
    }

    /// <devdoc>
    /// <para>Whether device type is a DALI input OSM PIR device.</para>
    /// </devdoc>
    public static bool IsDaliOsmInputPirDeviceType(ISystemDeviceType deviceType) {
      // The null check is redundant with the reference comparison, but it keeps the same shape as
      // the sibling checks.
      return (deviceType != null && deviceType == DaliPir);
    }

    /// <devdoc>
    /// <para>Whether device type is a DALI input OSM light sensor device
    ///  </para>
    /// </devdoc>
    public static bool IsDaliOsmInputLightSensorDeviceType(ISystemDeviceType deviceType) {
      return (deviceType != null && deviceType == DaliLightSensor);
    }

    /// <devdoc>
    /// <para>Whether device type is a DALI input OSM button device</para>
    /// </devdoc>
    public static bool IsDaliOsmInputButtonDeviceType(ISystemDeviceType deviceType) {
      return (deviceType != null && deviceType == DaliButton);
    }

    /// <devdoc>
    /// <para>Whether device type is a DALI input OSM invalid device</para>
    /// </devdoc>
    public static bool IsDaliOsmInputInvalidDeviceType(ISystemDeviceType deviceType) {
      return (deviceType != null && deviceType == DaliInvalidInput);
    }
  }
}
