
namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    /// <summary>
    /// The descriptor of an attribute that holds a boolean value.
    /// </summary>
    public interface IBoolAttributeDescriptor : IAttributeDescriptor<bool>
    {
    }
}
