namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// Converts design-time values to and from the text that is stored and shown.
    /// </summary>
    public interface IDesignTimeBlockDataType<TDesignTimeValueType>
    {
        /// <summary>
        /// Converts a design-time value to its text value for design-time.
        /// </summary>
        /// <param name="value">The design-time value to convert.</param>
        /// <returns>The text value.</returns>
        string GetTextValueForDesignTime(TDesignTimeValueType value);

        /// <summary>
        /// Parses a textual representation of the data of this type to the design-time structure.
        /// </summary>
        /// <param name="textValue">The text representation.</param>
        /// <param name="fallbackValue">A fallback value that is used when the text value can't be parsed.</param>
        /// <param name="value">The parsed value if successful.</param>
        /// <returns><see langword="true" /> if parsing has succeeded, <see langword="false" /> if parsing has failed.</returns>
        bool ParseTextValueForDesignTime(string textValue, TDesignTimeValueType fallbackValue, out TDesignTimeValueType value);
    }
}
