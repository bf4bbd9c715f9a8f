/*
 * Converts a design-time value to text and parses text back, given a fallback value, reporting
 * success as a bool.
 */
namespace Torverex.Content.Model
{
    public interface IDesignTimePropertyType<TDesignTimeValueType>
    {
        # region Public API

        string GetTextValueForDesignTime(TDesignTimeValueType value);

        bool ParseTextValueForDesignTime(string textValue, TDesignTimeValueType fallbackValue, out TDesignTimeValueType value);

        #endregion
    }
}
