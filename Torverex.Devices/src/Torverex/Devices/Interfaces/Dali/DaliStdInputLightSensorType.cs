using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using System.Collections.Generic;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Interfaces.Dali
{
  /// <devdoc>
  /// <para>DaliStdInput	Light Sensor type.</para>
  /// </devdoc>
  public class DaliStdInputLightSensorType
  {
    /// <devdoc>
    /// <para>Device Type.</para>
    /// </devdoc>
    public static readonly ISystemDeviceType DeviceType;
    /// <devdoc>
    /// <para>Device Type Manufacturer.</para>
    /// </devdoc>
    public static readonly string Manufacturer;
    /// <devdoc>
    /// <para>Device Type Name.</para>
    /// </devdoc>
    public static readonly string Name;
    /// <devdoc>
    /// <para>Device Type Name.</para>
    /// </devdoc>
    public static readonly string SuggestedName;
    /// <devdoc>
    /// <para>Device Type Identifier.</para>
    /// </devdoc>
    public static readonly string Identifier;


    /// <devdoc>
    /// <para>Identifier for attribute identifying lux min.</para>
    /// </devdoc>
    public static string IdentifierLuxMin;
    /// <devdoc>
    /// <para>Identifier for attribute identifying lux max.</para>
    /// </devdoc>
    public static string IdentifierLuxMax;
    /// <devdoc>
    /// <para>Identifier for attribute identifying hysteresis.</para>
    /// </devdoc>
    public static string IdentifierHysteresis;
    /// <devdoc>
    /// <para>Identifier for attribute identifying hysteresis min.</para>
    /// </devdoc>
    public static string IdentifierHysteresisMin;
    /// <devdoc>
    /// <para>Identifier for attribute identifying whether state reports are pushed or polled</para>
    /// </devdoc>
    public static string IdentifierReportTimer;
    /// <devdoc>
    /// <para>Identifier for attribute identifying the deadtime</para>
    /// </devdoc>
    public static string IdentifierDeadtimeTimer;


    /// <devdoc>
    /// <para>Name for attribute identifying lux min.</para>
    /// </devdoc>
    public static string NameLuxMin;
    /// <devdoc>
    /// <para>Name for attribute identifying lux max.</para>
    /// </devdoc>
    public static string NameLuxMax;
    /// <devdoc>
    /// <para>Name for attribute identifying hysteresis.</para>
    /// </devdoc>
    public static string NameHysteresis;
    /// <devdoc>
    /// <para>Name for attribute identifying hysteresis min.</para>
    /// </devdoc>
    public static string NameHysteresisMin;
    /// <devdoc>
    /// <para>Name for attribute identifying whether state reports are pushed or polled</para>
    /// </devdoc>
    public static string NameReportTimer;
    /// <devdoc>
    /// <para>Name for attribute identifying the deadtime</para>
    /// </devdoc>
    public static string NameDeadtimeTimer;


    /// <devdoc>
    /// <para>Description for attribute identifying lux min.</para>
    /// </devdoc>
    public static string DescriptionLuxMin;
    /// <devdoc>
    /// <para>Description for attribute identifying lux max.</para>
    /// </devdoc>
    public static string DescriptionLuxMax;
    /// <devdoc>
    /// <para>Description for attribute identifying hysteresis.</para>
    /// </devdoc>
    public static string DescriptionHysteresis;
    /// <devdoc>
    /// <para>Description for attribute identifying hysteresis min.</para>
    /// </devdoc>
    public static string DescriptionHysteresisMin;
    /// <devdoc>
    /// <para>Description for attribute identifying whether state reports are pushed or polled</para>
    /// </devdoc>
    public static string DescriptionReportTimer;
    /// <devdoc>
    /// <para>Description for attribute identifying the deadtime</para>
    /// </devdoc>
    public static string DescriptionDeadtimeTimer;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying lux min.</para>
    /// </devdoc>
    public static readonly IntegerAttributeDescriptor AttributeLuxMin;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying lux max.</para>
    /// </devdoc>
    public static readonly IntegerAttributeDescriptor AttributeLuxMax;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying hysteresis.</para>
    /// </devdoc>
    public static readonly ByteAttributeDescriptor AttributeHysteresis;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying hysteresis min.</para>
    /// </devdoc>
    public static readonly ByteAttributeDescriptor AttributeHysteresisMin;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying the deadtime.</para>
    /// </devdoc>
    public static readonly DoubleAttributeDescriptor AttributeDeadtimeTimer;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying whether state reports are pushed or polled</para>
    /// </devdoc>
    public static readonly ByteAttributeDescriptor AttributeReportTimer;

    /// <summary>
    /// Builds six light-sensor descriptors, creates the type and registers it. Several identifiers
    /// are shared with the absolute and occupancy types while the value types differ, so settings
    /// stored under one identifier may be read with another type.
    /// </summary>
    static DaliStdInputLightSensorType()
    {
      // Manufacturer
      Manufacturer = "INOVONICS";
      // Name
      Name = "DALI Input Lightsensor";
      // The suggested name for this type is "Invalid".
      SuggestedName = "Invalid";
      // Identifier
      Identifier = "40484CA1-6290-47FA-BBCD-3943DECB4459";

      // Same default and range as the OSM lux minimum, but under a different identifier.
      AttributeLuxMin =
        new IntegerAttributeDescriptor("B10F9BB0-8991-42D7-90E7-BF95F8FC62BD",
                                       DescriptionLuxMin,
                                       0,
                                       0,
                                       int.MaxValue);

      // Lux maximum defaults to 800 and must be at least 1. It is not checked against the minimum.
      AttributeLuxMax =
        new IntegerAttributeDescriptor("18C80411-1A69-4ACC-86C3-505177C4CFAF",
                                       DescriptionLuxMax,
                                       800,
                                       1,
                                       int.MaxValue);

      // Hysteresis is a byte that defaults to 5 within 0..25.
      AttributeHysteresis =
        new ByteAttributeDescriptor("C787A623-26B5-4148-AC15-CC720A3135BA",
                                    DescriptionHysteresis,
                                    5,
                                    0,
                                    25);

      // The hysteresis minimum defaults to 10, above the hysteresis default of 5. Both share the
      // range 0..25, and nothing ties one to the other.
      AttributeHysteresisMin =
        new ByteAttributeDescriptor("B5BEE5F5-E379-46D2-9BBB-F697926F8038",
                                    DescriptionHysteresisMin,
                                    10,
                                    0,
                                    25);

      // The deadtime identifier and values match the absolute and occupancy types: 1.5 within
      // 0..12.75.
      AttributeDeadtimeTimer =
        new DoubleAttributeDescriptor("32AAABF3-1C72-4556-9E2F-571C28F0DAF2",
                                      DescriptionDeadtimeTimer,
                                      1.5,
                                      0,
                                      12.75);

      // Declared as a byte here, while the absolute and occupancy types use a double under the
      // same identifier. 255 is the byte maximum, so the upper bound sits at the edge of the type.
      AttributeReportTimer =
        new ByteAttributeDescriptor("67D2AE31-D416-48BE-AF23-D5A6543D5541",
                                    DescriptionReportTimer,
                                    30,
                                    1,
                                    255);

      // Attribute order: lux range, both hysteresis values, report timer, deadtime.
      var attributes = new List<AttributeDescriptorBase>() {
                                  AttributeLuxMin,
                                  AttributeLuxMax,
                                  AttributeHysteresis,
                                  AttributeHysteresisMin,
                                  AttributeReportTimer,
                                  AttributeDeadtimeTimer
                                };
      // Created only after every descriptor above is assigned, because the list holds these field
      // values.
      DeviceType =
        new SystemDeviceType(Manufacturer,
                             null,
                             Name,
                             null,
                             Identifier,
                             false,
                             attributes,
                             null,
                             0,
                             SuggestedName);

      // Associate function sets
      var fs = new SystemDeviceTypeFunctionSetConfiguration<ISystemDeviceType>(DeviceType, DaliStdInputDeviceFunctionDescriptor.Type);
      // Registration runs once per process, in the static constructor. Creating instances through
      // the public constructor does not add the type again.
      DaliTypes.TypeCollection.Add(DeviceType);
    }

    /// <devdoc>
    /// <para>Default constructor.</para>
    /// </devdoc>
    public DaliStdInputLightSensorType()
    {
    }
  }

}
