using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Interfaces.Dali
{
  /// <devdoc>
  /// <para>DaliStdInput generic type.</para>
  /// </devdoc>
  public static class DaliStdInputGenericType
  {
    /// <devdoc>
    /// <para>Identifier for attribute identifying value poll rate in seconds.</para>
    /// </devdoc>
    public static string IdentifierValuePollRateInSeconds;
    /// <devdoc>
    /// <para>Identifier for attribute identifying event priority.</para>
    /// </devdoc>
    public static string IdentifierEventPriority;
    /// <devdoc>
    /// <para>Identifier for attribute identifying the event filter mask.</para>
    /// </devdoc>
    public static string IdentifierEventFilter;
    /// <devdoc>
    /// <para>Name for attribute identifying value poll rate in seconds.</para>
    /// </devdoc>
    public static string NameValuePollRateInSeconds;
    /// <devdoc>
    /// <para>Name for attribute identifying event priority.</para>
    /// </devdoc>
    public static string NameEventPriority;
    /// <devdoc>
    /// <para>Name for attribute identifying the event filter mask.</para>
    /// </devdoc>
    public static string NameEventFilter;
    /// <devdoc>
    /// <para>Description for attribute identifying value poll rate in
    /// seconds.</para>
    /// </devdoc>
    public static string DescriptionValuePollRateInSeconds;
    /// <devdoc>
    /// <para>Description for attribute identifying event priority.</para>
    /// </devdoc>
    public static string DescriptionEventPriority;
    /// <devdoc>
    /// <para>Description for attribute identifying the event filter mask.</para>
    /// </devdoc>
    public static string DescriptionEventFilter;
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
    /// <para>Descriptor for attribute identifying value poll rate in seconds.
    /// </para>
    /// </devdoc>
    public static readonly UintAttributeDescriptor AttributeValuePollRateInSeconds;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying event priority.</para>
    /// </devdoc>
    public static readonly ByteAttributeDescriptor AttributeEventPriority;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying the event filter mask.</para>
    /// </devdoc>
    public static readonly UintAttributeDescriptor AttributeEventFilter;

    /// <summary>
    /// Creates the generic standard-input type from the three shared descriptors of
    /// DaliStdInputBaseInstanceType. The descriptors are the same instances as in that class, not
    /// copies, so changing their defaults or ranges there changes this type too.
    /// </summary>
    static DaliStdInputGenericType()
    {
      Manufacturer = "INOVONICS";
      Name = "DALI Stdinput Generic";
      SuggestedName = "INOVONICS";
      Identifier = "875912A8-36BD-46E1-A9AB-31DC15FDE25A";

      // Poll rate defaults to 0 within 0..86400, and 86400 seconds is 24 hours.
      AttributeValuePollRateInSeconds =
        DaliStdInputBaseInstanceType.AttributeValuePollRateInSeconds;

      // Event priority is a byte that defaults to 5 within 2..5, so the default is already the
      // upper bound.
      AttributeEventPriority =
        DaliStdInputBaseInstanceType.AttributeEventPriority;

      // The event filter defaults to 16777215 (0xFFFFFF), which sets all 24 low bits and is also
      // the upper bound.
      AttributeEventFilter =
        DaliStdInputBaseInstanceType.AttributeEventFilter;

      // List order is poll rate, filter, priority, which differs from the order in which the
      // fields are declared.
      var attributes =
        new System.Collections.Generic.List<AttributeDescriptorBase>() {
                AttributeValuePollRateInSeconds, 
                AttributeEventFilter,
                AttributeEventPriority
              };

      // SuggestedName holds the same text as Manufacturer for this type.
      DeviceType =
        new SystemDeviceType(Manufacturer, null, Name, null,
                             Identifier, false, attributes, null, 0,
                             SuggestedName);

      // Associate function sets
      var fs = new SystemDeviceTypeFunctionSetConfiguration<ISystemDeviceType>(DeviceType, DaliStdInputDeviceFunctionDescriptor.Type);
      // Adds the type once to the shared DALI collection.
      DaliTypes.TypeCollection.Add(DeviceType);

    }
  }
}
