/*
 * Keeps a sliding window of the most recent inputCount values and returns their arithmetic mean.
 * While a default is set, the default is returned until the window is full.
 */
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal class CountBasedMovingAverageCalculator : IMovingAverageCalculator
    {
        private double? _defaultValue;
        private readonly LinkedList<double> _inputValues = new LinkedList<double>();

        private readonly long _inputCount;

        public CountBasedMovingAverageCalculator(long inputCount, double? defaultValue = null)
        {
            _defaultValue = defaultValue;
            _inputCount = inputCount;
        }

        public double GetMovingAverage()
        {
            // With no default, the mean covers whatever has been collected; with no values yet,
            // 0/0 gives NaN.
            if (!_defaultValue.HasValue)
            {
                return CalculateMovingAverage();
            }

            // For example, with inputCount 3 and default 0, the value 0 is returned after two
            // inputs, and the mean is returned from the third input on.
            if (_inputValues.Count >= _inputCount)
            {
                return CalculateMovingAverage();
            }

            return _defaultValue.Value;
        }

        public void AddInputValue(double inputValue)
        {
            // A full window drops its oldest value; for example, with inputCount 3 and inputs 1,
            // 2, 3, 4 the window holds 2, 3, 4 with a mean of 3. An inputCount of zero or less
            // acts as a window of one value.
            if (_inputValues.Count > 0 && _inputValues.Count >= _inputCount)
            {
                _inputValues.RemoveFirst();
                _inputValues.AddLast(inputValue);
            }
            else
            {
                _inputValues.AddLast(inputValue);
            }
        }

        /// <summary>
        /// Setting null makes GetMovingAverage always return the mean of the current window.
        /// </summary>
        public void SetDefaultValue(double? defaultValue)
        {
            _defaultValue = defaultValue;
        }

        private double CalculateMovingAverage()
        {
            double sum = 0;
            foreach (var inputValue in _inputValues)
            {
                sum += inputValue;
            }

            return sum / _inputValues.Count;
        }
    }
}
