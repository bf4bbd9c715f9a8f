using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Base of the property types whose design-time and runtime values are the same value type;
    /// the text form of both comes from one serializer.
    /// </summary>
    /// <typeparam name="TValueType">The value type of the described properties.</typeparam>
    public abstract class ValueTypePropertyType<TValueType> : ContentObjectPropertyType<TValueType, TValueType>
    {
        private readonly IValueTypeSerializer<TValueType> serializer;

        /// <summary>
        /// A type without serializer has no text form: its values give null and never parse.
        /// </summary>
        protected ValueTypePropertyType(string name, IValueTypeSerializer<TValueType> serializer)
            : base(name)
        {
            this.serializer = serializer;
        }

        /// <summary>
        /// A type without serializer: its values have no text form.
        /// </summary>
        protected ValueTypePropertyType(string name)
            : this(name, null)
        {
        }

        /// <summary>Gets the serializer of the text form, or null.</summary>
        public IValueTypeSerializer<TValueType> Serializer
        {
            get { return serializer; }
        }

        public override string GetTextValueForDesignTime(TValueType value)
        {
            return GetTextValue(value);
        }

        public override bool ParseTextValueForDesignTime(string textValue, TValueType fallbackValue, out TValueType value)
        {
            return ParseTextValue(textValue, fallbackValue, out value);
        }

        public override string GetTextValueForRuntime(TValueType value)
        {
            return GetTextValue(value);
        }

        public override bool ParseTextValueForRuntime(string textValue, TValueType fallbackValue, out TValueType value)
        {
            return ParseTextValue(textValue, fallbackValue, out value);
        }

        /// <summary>
        /// The design-time value is taken over unchanged.
        /// </summary>
        protected override void AssignDesignTimePropertyValueToRuntime(RuntimeContent runtimeContent, TValueType designTimeValue, RuntimeProperty<TValueType> target, object securityToken)
        {
            target.SetValueFromOwner(securityToken, designTimeValue);
        }

        /// <summary>
        /// Text form of a value; null stays null.
        /// </summary>
        protected virtual string GetTextValue(TValueType value)
        {
            if (value == null)
            {
                return null;
            }

            return serializer == null ? null : serializer.GetTextValue(value);
        }

        /// <summary>
        /// Parses a text form; a null text gives the fallback value and counts as parsed.
        /// </summary>
        protected virtual bool ParseTextValue(string textValue, TValueType fallbackValue, out TValueType value)
        {
            if (serializer == null)
            {
                value = fallbackValue;
                return false;
            }

            return serializer.ParseTextValue(textValue == null ? null : textValue.Trim(), false, fallbackValue, out value);
        }
    }
}
