
namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    /// <summary>
    /// The descriptor of an attribute that holds a byte value within a range.
    /// </summary>
    public interface IByteAttributeDescriptor : IRangeAttributeDescriptor<byte>
    {
    }
}
