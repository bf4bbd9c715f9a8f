
namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    /// <summary>
    /// The descriptor of an attribute that holds an unsigned long value within a range.
    /// </summary>
    public interface IULongAttributeDescriptor : IRangeAttributeDescriptor<ulong>
    {
    }
}
