
namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    /// <summary>
    /// The descriptor of an attribute that holds a floating-point value within a range.
    /// </summary>
    public interface IDoubleAttributeDescriptor : IRangeAttributeDescriptor<double>
    {
    }
}
