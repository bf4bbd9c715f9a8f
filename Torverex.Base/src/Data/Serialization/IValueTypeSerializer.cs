namespace Torverex.Base.Data.Serialization
{
    /// <summary>
    /// Two-way text conversion for one value type; GetTextValue output should parse back through
    /// ParseTextValue.
    /// </summary>
    public interface IValueTypeSerializer<TValueType> : Torverex.Contracts.Internal.IValueTypeSerializer<TValueType>
    {
        /// <summary>
        /// Returns a string representation of the given value.
        /// </summary>
        /// <param name="value">Value to return the string representation for.</param>
        /// <returns>String representation of value.</returns>
        string GetTextValue(TValueType value);
        /// <summary>
        /// Accepts a (date) formatted string and tries to parse it into the desired value.
        /// Returns success of the parsing. On failure, the fallback value is used and
        /// output-parameter <see cref="value"/> will have the same value as <see cref="fallbackValue"/>.
        /// </summary>
        /// <param name="textValue">Text value of value.</param>
        /// <param name="requiresValue">Whether to fail if a value is missing.</param>
        /// <param name="fallbackValue">When the text is not specified (empty or whitespace), or poorly formatted this value is used.</param>
        /// <param name="value">Resulting (parsed) value.</param>
        /// <returns>True when the resulting value could be parsed.</returns>
        bool ParseTextValue(string textValue, bool requiresValue, TValueType fallbackValue, out TValueType value);
    }
}
