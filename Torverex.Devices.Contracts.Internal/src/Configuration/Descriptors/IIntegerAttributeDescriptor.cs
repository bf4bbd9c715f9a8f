
namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    /// <summary>
    /// The descriptor of an attribute that holds an integer value within a range.
    /// </summary>
    public interface IIntegerAttributeDescriptor : IRangeAttributeDescriptor<int>
    {
    }
}
