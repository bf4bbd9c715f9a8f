/*
 * Stores a SecureString attribute whose text form is encrypted. TextValue turns the value into
 * plain text, encrypts it with a static key and salt, and Base64-encodes the result; TryParse
 * reverses those steps. TryParse and SetValue both cut values to the descriptor's MaxLength when
 * one is set.
 */
using System;
using System.Security;

using Torverex.Base.Utils;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Attributes
{
  internal class SecureStringAttribute : AttributeAccessor<SecureString>
  {
    /// <summary>
    /// Static, so every instance shares one key and salt. Text written by one instance's TextValue
    /// decrypts in any other instance's TryParse.
    /// </summary>
    private static readonly byte[] _key = new byte[16]; // key placeholder
    private static readonly byte[] _salt = new byte[16]; // salt placeholder

    private readonly int? _maxLength;

    public SecureStringAttribute(
      IAttributedElement owner,
      ISecureStringAttributeDescriptor descriptor)
      : base(owner, descriptor)
    {
      _maxLength = descriptor.MaxLength;
    }

    public override string TextValue
    {
      // A null value is treated as an empty string, so it still produces ciphertext.
      get { return Convert.ToBase64String(Security.EncryptNew(Security.ConvertToUnsecureString(_value ?? new SecureString()), _key, _salt)); }
    }

    public override bool TryParse(string value)
    {
      string unencrypted = Security.DecryptNew(Convert.FromBase64String(value), _key, _salt); // throws FormatException
      if (!_maxLength.HasValue || unencrypted.Length <= _maxLength.Value)
      {
        Value = Security.ConvertToSecureString(unencrypted);
        return true;
      }
      // Truncation still reports success. With MaxLength 8, the decrypted text abcdefghijk becomes
      // abcdefgh.
      Value = Security.ConvertToSecureString(unencrypted.Substring(0, _maxLength.Value));
      return true;
    }

    public override void SetValue(object value)
    {
      SecureString s = value as SecureString;
      if (s != null && _maxLength.HasValue && s.Length > _maxLength.Value)
      {
        string unsecure = Security.ConvertToUnsecureString(s).Substring(0, _maxLength.Value);
        base.SetValue(Security.ConvertToSecureString(unsecure));
      }
      else
      {
        base.SetValue(value);
      }
    }
  }
}
