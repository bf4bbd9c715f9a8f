/*
 * Runtime property for any value type that can render its value as text but never parses text
 * back.
 */
namespace Torverex.Content.Model
{
    /// <summary>
    /// A generic runtime instance of a property type.
    /// </summary>
    sealed class BaseRuntimeProperty<TValueType>
        : RuntimeProperty<TValueType>
    {
        public BaseRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<TValueType, TValueType> description)
            : base(owner, description, description.InitialValue)
        {
        }

        public override string GetTextValue()
        {
            var value = this.Value;
            // A null value gives null text rather than an empty string; otherwise the value's own
            // ToString decides the format.
            return value == null ? null : value.ToString();
        }

        public override bool TryParse(string textValue)
        {
            return false;
        }
    }
}
