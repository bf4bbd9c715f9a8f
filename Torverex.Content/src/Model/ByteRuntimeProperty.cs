/*
 * Runtime byte property that starts from the descriptor's initial value and adds no behaviour.
 */
namespace Torverex.Content.Model
{
    sealed class ByteRuntimeProperty
        : RuntimeProperty<byte>
    {
        public ByteRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<byte, byte> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
