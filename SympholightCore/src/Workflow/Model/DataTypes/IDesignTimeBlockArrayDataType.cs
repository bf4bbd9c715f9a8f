/*
 * Converts a design-time array value into a list of texts and parses such a list back, taking a
 * fallback value and returning a success flag.
 */
namespace SympholightCore.Workflow.Model.DataTypes
{
    using System.Collections.Generic;

    public interface IDesignTimeBlockArrayDataType<TDesignTimeArrayValueType>
    {
        IList<string> GetTextValuesForDesignTime(TDesignTimeArrayValueType value);

        bool ParseTextValuesForDesignTime(IReadOnlyList<string> textValues, TDesignTimeArrayValueType fallbackValue, out TDesignTimeArrayValueType value);
    }
}
