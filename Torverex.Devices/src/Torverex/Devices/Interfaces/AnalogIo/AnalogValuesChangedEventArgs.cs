/*
 * Event data carrying a full set of analog input values, together with per-input flags telling
 * which of them changed.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo;

namespace Torverex.Devices.Interfaces.AnalogIo
{
    public sealed class AnalogValuesChangedEventArgs : EventArgs
    {
        private readonly int[] _currentValues;
        private readonly bool[] _isValueChanged;

        /// <summary>
        /// Both arrays are kept as given, not copied.
        /// </summary>
        public AnalogValuesChangedEventArgs(int[] currentValues, bool[] isValueChanged)
        {
            _currentValues = currentValues;
            _isValueChanged = isValueChanged;
        }
        public int[] CurrentValues=> _currentValues;

        public bool[] IsValueChanged=> _isValueChanged;
    }
}
