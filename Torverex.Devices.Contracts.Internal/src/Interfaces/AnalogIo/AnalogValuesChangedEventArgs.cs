/*
 * Reports a set of analog integer values alongside an array of change flags.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo
{
    public sealed class AnalogValuesChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Neither array is copied, so a later write by the raiser or by any handler is seen by
        /// every other holder. Their lengths are not checked against each other.
        /// </summary>
        private readonly int[] _currentValues;
        private readonly bool[] _isValueChanged;

        public AnalogValuesChangedEventArgs(int[] currentValues, bool[] isValueChanged)
        {
            _currentValues = currentValues;
            _isValueChanged = isValueChanged;
        }

        public int[] CurrentValues
        {
            get { return _currentValues; }
        }

        public bool[] IsValueChanged
        {
            get { return _isValueChanged; }
        }
    }
}
