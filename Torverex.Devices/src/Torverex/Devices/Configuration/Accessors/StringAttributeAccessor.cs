/*
 * Stores a string configuration value and cuts text longer than the descriptor's optional maximum
 * length, both when parsing and when set through SetValue.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Accessors
{
    internal sealed class StringAttributeAccessor : AttributeAccessor<string>
    {
        private readonly int? _maxLength;

        public StringAttributeAccessor(IAttributedElement owner, IStringAttributeDescriptor descriptor)
            : base(owner, descriptor)
        {
            _maxLength = descriptor.MaxLength;
        }

        /// <summary>
        /// Tries to convert a string, in particular the one read from a config file, into a value.
        /// </summary>
        public override bool TryParse(string value)
        {
            // Null or empty input becomes an empty string, so parsing never stores null and always
            // reports success.
            if (string.IsNullOrEmpty(value))
            {
                Value = string.Empty;
                return true;
            }

            if (_maxLength == null || value.Length <= _maxLength.Value)
            {
                Value = value;
                return true;
            }

            // For example, with a maximum of 32, a 40-character input keeps its first 32
            // characters and still returns true.
            Value = value.Substring(0, _maxLength.Value);
            return true;
        }

        public override void SetValue(object value)
        {
            var stringValue = value as string;
            // Non-string values, including null, pass to the base unchanged. Assigning Value
            // directly bypasses this truncation.
            if (stringValue != null && _maxLength != null && stringValue.Length > _maxLength.Value)
                base.SetValue(stringValue.Substring(0, _maxLength.Value));
            else
                base.SetValue(value);
        }
    }
}
