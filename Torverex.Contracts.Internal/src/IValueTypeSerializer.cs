namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// Defines an object that serializes a type of a rendering parameter in such a way
    /// that it can be processed externally in a format not related to subject's value type.
    /// </summary>
    /// <typeparam name="TValueType">Object type to serialize</typeparam>
    public interface IValueTypeSerializer<TValueType>
    {
        /// <summary>
        /// Serializes a subject instance to string.
        /// </summary>
        /// <param name="value">Value to serialize</param>
        string GetTextValue( TValueType value );

        /// <summary>
        /// Creates a subject instance from a string.
        /// </summary>
        /// <param name="textValue">Text value to parse.</param>
        /// <param name="requiresValue">
        /// Flag defining whether the value undergoing parsing is required or optional.
        /// </param>
        /// <param name="fallbackValue">Value to use if the text value cannot be parsed.</param>
        /// <param name="value">The desired output value.</param>
        /// <returns>True on success, false otherwise.</returns>
        /// <remarks>Is not specific for different item types, but subject object must serialize itself.</remarks>
        bool ParseTextValue( string textValue, bool requiresValue, TValueType fallbackValue, out TValueType value );
    }

    /// <summary>
    /// Array variant that converts each element to its own text entry instead of one string.
    /// </summary>
    public interface IArrayValueTypeSerializer<TArrayValueType> : IValueTypeSerializer<TArrayValueType>
    {
        /// <summary>
        /// Returns one string per element of the value.
        /// </summary>
        System.Collections.Generic.IList<string> GetTextValues(TArrayValueType value);
        /// <summary>
        /// Like ParseTextValue, the fallback value is returned through value when parsing fails.
        /// </summary>
        bool ParseTextValues(System.Collections.Generic.IReadOnlyList<string> textValues, bool requiresValue, TArrayValueType fallbackValue, out TArrayValueType value);
    }
}
