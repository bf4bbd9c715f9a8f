using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Interfaces.Dali
{
  /// <devdoc>
  /// <para>DaliStdInput common caracteristics for common instance types.</para>
  /// </devdoc>
  public static class DaliStdInputBaseInstanceType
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
    /// <para>Identifier for attribute identifying resolution.</para>
    /// </devdoc>
    public static string IdentifierResolution;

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
    /// <para>Name for attribute identifying resolution.</para>
    /// </devdoc>
    public static string NameResolution;

    /// <devdoc>
    /// <para>Description for attribute identifying value poll rate in seconds.</para>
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
    /// <para>Description for attribute identifying resolution.</para>
    /// </devdoc>
    public static string DescriptionResolution;

    /// <devdoc>
    /// <para>Descriptor for attribute identifying value poll rate in seconds.</para>
    /// </devdoc>
    public static readonly UintAttributeDescriptor AttributeValuePollRateInSeconds =
      new UintAttributeDescriptor("FEA4028D-0F6C-49CF-A384-2ACBAEE36AC0",
                             DescriptionValuePollRateInSeconds, 0,
                             0, 86400);

    /// <devdoc>
    /// <para>Descriptor for attribute identifying event priority.</para>
    /// </devdoc>
    public static readonly
         ByteAttributeDescriptor AttributeEventPriority =
           new ByteAttributeDescriptor("00EB80EE-E248-4CCA-B3DD-20CC74514723",
                                  DescriptionEventPriority, 5, 2, 5);

    /// <devdoc>
    /// <para>Descriptor for attribute identifying the event filter mask.</para>
    /// </devdoc>
    public static readonly
        UintAttributeDescriptor AttributeEventFilter =
          new UintAttributeDescriptor("EA95252C-B5E0-4322-973B-F75392A7F76E",
                                 DescriptionEventFilter, 16777215,
                                 0, 16777215);
  }
}
