using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using System.Collections.Generic;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Interfaces.Dali
{
  /// <devdoc>
  /// <para>DaliStdInput absolute type.</para>
  /// </devdoc>
  public class DaliStdInputAbsoluteType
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
    /// <para>Device Type Identifier.</para>
    /// </devdoc>
    public static readonly string Identifier;


    /// <devdoc>
    /// <para>Identifier for attribute identifying mode (properties or values)</para>
    /// </devdoc>
    public static string IdentifierMode;
    /// <devdoc>
    /// <para>Identifier for attribute identifying whether state reports are pushed or polled</para>
    /// </devdoc>
    public static string IdentifierReportTimer;
    /// <devdoc>
    /// <para>Identifier for attribute identifying the deadtime</para>
    /// </devdoc>
    public static string IdentifierDeadtimeTimer;


    /// <devdoc>
    /// <para>Name for attribute identifying mode (properties or values)</para>
    /// </devdoc>
    public static string NameMode;
    /// <devdoc>
    /// <para>Name for attribute identifying whether state reports are pushed or polled</para>
    /// </devdoc>
    public static string NameReportTimer;
    /// <devdoc>
    /// <para>Name for attribute identifying the deadtime</para>
    /// </devdoc>
    public static string NameDeadtimeTimer;


    /// <devdoc>
    /// <para>Description for attribute identifying mode (properties or values)</para>
    /// </devdoc>
    public static string DescriptionMode;
    /// <devdoc>
    /// <para>Description for attribute identifying whether state reports are pushed or polled</para>
    /// </devdoc>
    public static string DescriptionReportTimer;
    /// <devdoc>
    /// <para>Description for attribute idenitfying the deadtime</para>
    /// </devdoc>
    public static string DescriptionDeadtimeTimer;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying the deadtime.</para>
    /// </devdoc>
    public static readonly DoubleAttributeDescriptor AttributeDeadtimeTimer;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying whether state reports are pushed or polled</para>
    /// </devdoc>
    public static readonly DoubleAttributeDescriptor AttributeReportTimer;

    /// <summary>
    /// Builds the descriptors, then the type from them, then the function set, and finally
    /// registers the type. Reordering these steps would pass null descriptors into the attribute
    /// list.
    /// </summary>
    static DaliStdInputAbsoluteType()
    {
      // Manufacturer
      Manufacturer = "INOVONICS";
      // Name
      Name = "DALI Stdinput Absolute";
      // Identifier
      Identifier = "F8D01E2E-F65B-46C4-A7A9-D993CA59E7F0";

      // This reuses the deadtime attribute identifier that the light sensor and occupancy types
      // also use. Each class still creates its own descriptor instance, with default 1.5 within
      // 0..12.75.
      AttributeDeadtimeTimer =
        new DoubleAttributeDescriptor("32AAABF3-1C72-4556-9E2F-571C28F0DAF2",
                                      DescriptionDeadtimeTimer,
                                      1.5,
                                      0,
                                      12.75);

      // Shares its identifier with the report timer of the light sensor and occupancy types. Here
      // it is a double defaulting to 30 within 1..255, while the light sensor declares it as a
      // byte.
      AttributeReportTimer =
        new DoubleAttributeDescriptor("67D2AE31-D416-48BE-AF23-D5A6543D5541",
                                      DescriptionReportTimer,
                                      30.0,
                                      1,
                                      255);

      // List order is report timer then deadtime, the reverse of the order in which the fields are
      // assigned.
      var attributes = new List<AttributeDescriptorBase>() { AttributeReportTimer,
                                                              AttributeDeadtimeTimer};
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
                             "Torverex.Devices.Configuration.DaliStdInput.DaliStdInputAbsoluteType");

      // Associate function sets
      var fs = new SystemDeviceTypeFunctionSetConfiguration<ISystemDeviceType>(DeviceType, DaliStdInputDeviceFunctionDescriptor.Type);
      // Each static constructor adds its own type once to the shared collection.
      DaliTypes.TypeCollection.Add(DeviceType);

    }
  }
}
