/*
 * Reports the current state of a digital slot as an integer bitfield, without saying which bits
 * changed; slot and bitfield are stored as given and not range-checked.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput
{
    public sealed class DigitalSlotValueChangedEventArgs : EventArgs
    {
        private readonly int _slot;
        private readonly int _currentBitfield;

        public DigitalSlotValueChangedEventArgs(int slot, int currentBitfield)
        {
            _slot = slot;
            _currentBitfield = currentBitfield;
        }

        public int Slot
        {
            get { return _slot; }
        }

        public int CurrentBitfield
        {
            get { return _currentBitfield; }
        }
    }
}
