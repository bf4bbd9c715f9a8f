/*
 * Defines one DALI input device type as static state. The static constructor sets the
 * manufacturer, name, suggested name and identifier, builds one string attribute descriptor, wraps
 * them into a SystemDeviceType, links that type to the DaliStdInput device function type and adds
 * it to the shared DaliTypes collection. The runtime runs this constructor once, on first access
 * to any static member, so the type joins the collection only after something touches this class.
 */
using System.Collections.Generic;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Interfaces.Dali
{
  /// <devdoc>
  /// <para>DaliStd device type.</para>
  /// </devdoc>
  public static class DaliStdInputDeviceType
  {
    /// <devdoc>
    /// <para>Descriptor for the device type.</para>
    /// </devdoc>
    public static readonly ISystemDeviceType DeviceType;

    /// <devdoc>
    /// <para>Device type manufacturer.</para>
    /// </devdoc>
    public static readonly string Manufacturer;

    /// <devdoc>
    /// <para>Device type name.</para>
    /// </devdoc>
    public static readonly string Name;

    /// <devdoc>
    /// <para>Device type default name.</para>
    /// </devdoc>
    public static readonly string SuggestedName;

    /// <devdoc>
    /// <para>Device type identifier.</para>
    /// </devdoc>
    public static readonly string Identifier;

    public static string IdentifierMemoryBanks;
    public static string IdentifierGtin;

    public static string NameMemoryBanks;
    public static string NameGtin;

    public static string DescriptionMemoryBanks;
    public static string DescriptionGtin;

    /// <summary>
    /// The only descriptor placed in this device type's attribute list.
    /// </summary>
    public static readonly StringAttributeDescriptor AttributeMemoryBanks;

    /// <summary>
    /// Order matters here: the descriptor must exist before the attribute list is built, and
    /// DeviceType must be built before the function set and collection can reference it.
    /// </summary>
    static DaliStdInputDeviceType()
    {
      Manufacturer = "INOVONICS";
      Name = "DALI Stdinput";
      SuggestedName = "INI-DA-1W";
      Identifier = "8EAAB86C-9246-4A5E-ABD6-B0E420A8B0C5";
      // Built with an empty string as its default value.
      AttributeMemoryBanks =
        new StringAttributeDescriptor("2FB92530-11C3-42C5-B9B0-4870EE3AEBA0",
                                      DescriptionMemoryBanks,
                                      "",
                                      null);

      // Attribute list
      var attributes = new List<AttributeDescriptorBase>() {
        AttributeMemoryBanks
      };

      // Create device type
      DeviceType =
        new SystemDeviceType(Manufacturer, null,
                             Name, null, Identifier, false, attributes,
                             null, 0, SuggestedName);

      // Associate function sets
      var fs = new SystemDeviceTypeFunctionSetConfiguration<ISystemDeviceType>(DeviceType, DaliStdInputDeviceFunctionDescriptor.Type);
      // Since static constructors run at most once, this Add is not repeated for this class.
      DaliTypes.TypeCollection.Add(DeviceType);
    }
  }
}
