
namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    /// <summary>
    /// The descriptor of an attribute that holds an unsigned integer value within a range.
    /// </summary>
    public interface IUintAttributeDescriptor : IRangeAttributeDescriptor<uint>
    {
    }
}
