/*
 * A design-time property for floats whose constructor starts the value at the descriptor's
 * InitialValue.
 */
namespace Torverex.Content.Model
{
    internal sealed class FloatDesignTimeProperty : DesignTimeProperty<float>
    {
        internal FloatDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<float, float> description)
          : base(owner, description, description.InitialValue)
        {
        }
    }
}
