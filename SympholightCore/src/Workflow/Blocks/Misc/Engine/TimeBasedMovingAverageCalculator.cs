/*
 * Keeps a moving average over the inputs added within the last N whole seconds. Inputs are stored
 * newest-first with a timestamp in seconds taken from HighResolutionCounter. Old entries are
 * trimmed each time an input is added, not when the average is read. While a default value is set,
 * GetMovingAverage returns that default until N seconds have passed since the first input.
 */
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    using System;
    using System.Linq;

    using Torverex.Base.Utils;

    internal class TimeBasedMovingAverageCalculator : IMovingAverageCalculator
    {
        private readonly int _seconds;
        private double? _defaultValue;
        private readonly LinkedList<Tuple<long, double>> _inputValues = new LinkedList<Tuple<long, double>>();
        /// <summary>
        /// Time in seconds of the first input ever added; -1 means no input yet.
        /// </summary>
        private long _firstInputTime = -1;

        public TimeBasedMovingAverageCalculator(int seconds, double? defaultValue = null)
        {
            this._seconds = seconds;
            _defaultValue = defaultValue;
        }

        public double GetMovingAverage()
        {
            if (!_defaultValue.HasValue)
                return CalculateMovingAverage();

            if (_firstInputTime == -1 || HighResolutionCounter.Microseconds / 1000000 - _firstInputTime < _seconds)
                return _defaultValue.Value;

            return CalculateMovingAverage();
        }

        public void AddInputValue(double inputValue)
        {
            if (_firstInputTime == -1)
                _firstInputTime = HighResolutionCounter.Microseconds / 1000000;

            _inputValues.AddFirst(new Tuple<long, double>(HighResolutionCounter.Microseconds / 1000000, inputValue));

            // Example with 10 seconds, the time now 100, and entries stamped 100, 95, 85 and 80.
            // The walk from the oldest counts 80 and 85 (both below 90) and stops at 95, so two
            // entries are removed. The newest entry is never counted.
            int outdatedCount = CountOutdatedInputValues(_inputValues.Last, 0);
            for (int i = 0; i < outdatedCount; i++)
                _inputValues.RemoveLast();
        }

        public void SetDefaultValue(double? defaultValue)
        {
            _defaultValue = defaultValue;
        }

        private int CountOutdatedInputValues(LinkedListNode<Tuple<long, double>> currentNode, int outdatedValuesCount)
        {
            if (currentNode.Value.Item1 < HighResolutionCounter.Microseconds / 1000000 - _seconds && currentNode.Previous != null)
                return CountOutdatedInputValues(currentNode.Previous, outdatedValuesCount + 1);
            return outdatedValuesCount;
        }

        private double CalculateMovingAverage()
        {
            double sum = 0;
            foreach (var value in _inputValues)
            {
                sum += value.Item2;
            }

            // With no inputs this is 0/0, which gives NaN.
            double mAverage = sum / _inputValues.Count;

            return mAverage;

        }

    }
}
