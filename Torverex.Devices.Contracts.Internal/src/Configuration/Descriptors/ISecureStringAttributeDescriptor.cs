/*
 * Descriptor for SecureString attributes. MaxLength is nullable, so a length limit may be absent.
 */
using System.Security;

namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    public interface ISecureStringAttributeDescriptor : IAttributeDescriptor<SecureString>
    {
        int? MaxLength { get; }
    }
}
