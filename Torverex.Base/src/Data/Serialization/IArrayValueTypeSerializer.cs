using System.Collections.Generic;

namespace Torverex.Base.Data.Serialization
{
    /// <summary>
    /// Extends the single-value serializer so one value can map to several strings instead of one.
    /// </summary>
    public interface IArrayValueTypeSerializer<TArrayValueType> : IValueTypeSerializer<TArrayValueType>, Torverex.Contracts.Internal.IArrayValueTypeSerializer<TArrayValueType>
    {
        /// <summary>
        /// Returns a named list of string representations for the given value.
        /// </summary>
        /// <param name="value">Value to be represented as a list of strings.</param>
        /// <returns>List of string-representations.</returns>
        IList<string> GetTextValues(TArrayValueType value);
        /// <summary>
        /// Accepts a list of textrepresentations and tries to parse it into a value.
        /// Returns success of the parsing. On failure, the fallback value is used and
        /// output-parameter <see cref="value"/> will have the same value as <see cref="fallbackValue"/>.
        /// </summary>
        /// <param name="textValues">List of strings to be parsed.</param>
        /// <param name="requiresValue">Whether to fail if on missing parts of the value.</param>
        /// <param name="fallbackValue">When the text is not specified (empty or whitespace), or poorly formatted this value is used.</param>
        /// <param name="value">The result of the parse-attempt.</param>
        /// <returns>State of success.</returns>
        bool ParseTextValues(IReadOnlyList<string> textValues, bool requiresValue, TArrayValueType fallbackValue, out TArrayValueType value);
    }
}
