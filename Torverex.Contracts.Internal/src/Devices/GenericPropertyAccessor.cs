/*
 * Accessor that PropertyDescriptor.GetAccessor returns, starting from the descriptor's
 * InitialValue.
 */
namespace Torverex.Contracts.Internal.Devices
{
    internal sealed class GenericPropertyAccessor<TValueType> : PropertyAccessor<TValueType>
    {
        public GenericPropertyAccessor(PropertyDescriptor<TValueType> descriptor) : base(descriptor)
        {
            // The base constructor has already rejected a null descriptor here.
            Value = descriptor.InitialValue;
        }
    }
}
