/*
 * Declares a moving average fed one value at a time, with a nullable default.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    public interface IMovingAverageCalculator
    {
        double GetMovingAverage();
        void AddInputValue(double inputValue);
        void SetDefaultValue(double? defaultValue);
    }
}
