/*
 * String attribute that enforces the descriptor's optional MaxLength by cutting longer values
 * instead of rejecting them. This applies both when parsing text and when values are set directly.
 */
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Attributes
{
  internal sealed class StringAttribute : AttributeAccessor<string>
  {
    private readonly int? _maxLength;

    public StringAttribute(
      IAttributedElement owner,
      IStringAttributeDescriptor descriptor)
      : base(owner, descriptor)
    {
      _maxLength = descriptor.MaxLength;
    }

    public override bool TryParse(string value)
    {
      // Null or empty input becomes string.Empty, so parsing never stores null. Like the other
      // branches, this one returns true.
      if (string.IsNullOrEmpty(value))
      {
        Value = string.Empty;
        return true;
      }
      if (!_maxLength.HasValue || value.Length <= _maxLength.Value)
      {
        Value = value;
        return true;
      }
      Value = value.Substring(0, _maxLength.Value);
      return true;
    }

    public override void SetValue(object value)
    {
      string s = value as string;
      // Non-strings, null, and strings within the limit pass to the base unchanged. With MaxLength
      // 5, Hello world becomes Hello.
      if (s != null && _maxLength.HasValue && s.Length > _maxLength.Value)
      {
        base.SetValue(s.Substring(0, _maxLength.Value));
      }
      else
      {
        base.SetValue(value);
      }
    }
  }
}
