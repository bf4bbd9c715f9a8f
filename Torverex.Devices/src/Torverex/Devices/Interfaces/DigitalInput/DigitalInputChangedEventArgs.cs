/*
 * Carries the index and new value of one digital input for a DigitalInputChanged notification;
 * both are fixed at construction and exposed read-only.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;

namespace Torverex.Devices.Interfaces.DigitalInput
{
    /// <summary>
    /// Event arguments for the DigitalInputChanged event.
    /// </summary>
    public sealed class DigitalInputChangedEventArgs : EventArgs
    {
        private readonly int _index;
        private readonly int _value;

        public DigitalInputChangedEventArgs(int index, int value)
        {
            this._index = index;
            this._value = value;
        }

        public int Index => this._index;

        public int Value => this._value;
    }
}
