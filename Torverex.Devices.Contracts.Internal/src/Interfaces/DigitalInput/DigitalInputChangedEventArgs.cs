/*
 * Reports one digital input change as an index and an integer value, both fixed at construction
 * and exposed read-only; neither is range-checked.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput
{
    public sealed class DigitalInputChangedEventArgs : EventArgs
    {
        private readonly int _index;
        private readonly int _value;

        public DigitalInputChangedEventArgs(int index, int value)
        {
            _index = index;
            _value = value;
        }

        public int Index
        {
            get { return _index; }
        }

        public int Value
        {
            get { return _value; }
        }
    }
}
