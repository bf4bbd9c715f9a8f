/*
 * Design-time byte property that starts from the descriptor's initial value and adds no behaviour.
 */
namespace Torverex.Content.Model
{
    sealed class ByteDesignTimeProperty
        : DesignTimeProperty<byte>
    {
        internal ByteDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<byte, byte> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
