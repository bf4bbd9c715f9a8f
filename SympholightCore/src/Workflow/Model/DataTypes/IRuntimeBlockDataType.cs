namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// Converts runtime values to and from their text form.
    /// </summary>
    public interface IRuntimeBlockDataType<TRuntimeValueType>
    {
        /// <summary>
        /// Converts a run-time value to its text value for run-time.
        /// </summary>
        /// <param name="value">The run-time value to convert.</param>
        /// <returns>The text value.</returns>
        string GetTextValueForRuntime(TRuntimeValueType value);

        /// <summary>
        /// Parses a textual representation of the data of this type to the run-time structure.
        /// </summary>
        /// <param name="textValue">The text representation.</param>
        /// <param name="fallbackValue">A fallback value that is used when the text value can't be parsed.</param>
        /// <param name="value">The parsed value if successful.</param>
        /// <returns><see langword="true" /> if parsing has succeeded, <see langword="false" /> if parsing has failed.</returns>
        bool ParseTextValueForRuntime(string textValue, TRuntimeValueType fallbackValue,
            out TRuntimeValueType value);
    }
}
