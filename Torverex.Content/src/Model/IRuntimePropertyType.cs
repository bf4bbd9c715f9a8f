/*
 * Converts a runtime value to text and parses text back with a fallback, returning success as a
 * bool.
 */
namespace Torverex.Content.Model
{
    public interface IRuntimePropertyType<TRuntimeValueType>
    {
        # region Public API

        string GetTextValueForRuntime(TRuntimeValueType value);

        bool ParseTextValueForRuntime(string textValue, TRuntimeValueType fallbackValue, out TRuntimeValueType value);

        #endregion
    }
}
