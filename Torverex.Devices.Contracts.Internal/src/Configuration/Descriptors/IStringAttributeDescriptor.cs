/*
 * Descriptor for string attributes, whose MaxLength limit may be null.
 */
namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    public interface IStringAttributeDescriptor : IAttributeDescriptor<string>
    {
        int? MaxLength { get; }
    }
}
