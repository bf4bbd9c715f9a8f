using System;
using System.Security;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Accessors
{
    /// <summary>
    /// Accessor für sensibles Attribut vom Typ "String";
    /// </summary>
    internal sealed class SecureStringAttributeAccessor : AttributeAccessor<SecureString>
    {
        /// <summary>
        /// TextValue and TryParse pass the same salt and IV. Stored text reads back only while both
        /// stay unchanged.
        /// </summary>
        private static readonly byte[] _salt = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static readonly byte[] _iv = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Maximale Länge des Attribut-Wertes, im unverschlüsselten Zustand;
        /// </summary>
        private readonly int? _maxLength;

        public SecureStringAttributeAccessor(IAttributedElement owner, ISecureStringAttributeDescriptor descriptor)
            : base(owner, descriptor)
        {
            _maxLength = descriptor.MaxLength;
        }

        /// <summary>
        /// Der verschlüsselte Text, darf im Text-Format gespeichert werden;
        /// </summary>
        public override string TextValue
        {
            get
            {
                // A null value is written as an encrypted empty string, so the text is never null.
                var textValue = _value ?? new SecureString();
                return Convert.ToBase64String(Security.EncryptNew(Security.ConvertToUnsecureString(textValue), _salt, _iv));
            }
        }

        /// <summary>
        /// Tries to convert a string, in particular the one read from a config file, into a value.
        /// </summary>
        public override bool TryParse(string value)
        {
            // Never returns false. Null input or invalid Base64 throws from
            // Convert.FromBase64String instead.
            var unsecurePwd = Security.DecryptNew(Convert.FromBase64String(value), _salt, _iv);
            // Overlong plaintext is cut. With MaxLength 8, only the first 8 of 12 characters are
            // kept.
            if (_maxLength != null && unsecurePwd.Length > _maxLength.Value)
            {
                Value = Security.ConvertToSecureString(unsecurePwd.Substring(0, _maxLength.Value));
                return true;
            }
            Value = Security.ConvertToSecureString(unsecurePwd);
            return true;
        }

        /// <summary>
        /// validates passwords value
        /// </summary>
        public override void SetValue(object value)
        {
            var secureValue = value as SecureString;
            // Null and non-SecureString values go to the base cast unchanged. Only overlong values
            // are truncated, through a plain-string round trip.
            if (secureValue != null && _maxLength != null && secureValue.Length > _maxLength.Value)
            {
                var unsecurStringValue = Security.ConvertToUnsecureString(secureValue);
                unsecurStringValue = unsecurStringValue.Substring(0, _maxLength.Value);
                base.SetValue(Security.ConvertToSecureString(unsecurStringValue));
            }
            else
                base.SetValue(value);
        }
    }
}
