/*
 * A runtime property of any value type that starts at the descriptor's initial value and has no
 * text form: GetTextValue yields null.
 */
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls
{
    internal sealed class ApGenericRuntimeProperty<TValueType> : RuntimeProperty<TValueType>
    {
        public ApGenericRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<TValueType, TValueType> description)
            : base(owner, description, description.InitialValue)
        {
        }
        
        public override string GetTextValue()
        {
            return null;
        }

        /// <summary>
        /// Rejects every string and leaves the value unchanged, so text input can never set this
        /// property.
        /// </summary>
        public override bool TryParse(string textValue)
        {
            return false;
        }
    }
}
