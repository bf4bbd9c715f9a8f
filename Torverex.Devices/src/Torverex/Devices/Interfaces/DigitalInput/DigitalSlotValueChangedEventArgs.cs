/*
 * Carries a slot number and that slot's whole current bitfield for a SlotValueChanged
 * notification, so a handler gets the full bitfield of the slot; both values are fixed at
 * construction.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;

namespace Torverex.Devices.Interfaces.DigitalInput
{
    /// <summary>
    /// Event arguments for the SlotValueChanged event.
    /// </summary>
    public sealed class DigitalSlotValueChangedEventArgs : EventArgs
    {
        private readonly int _slot;
        private readonly int _currentBitfield;

        public DigitalSlotValueChangedEventArgs(int slot, int currentBitfield)
        {
            this._slot = slot;
            this._currentBitfield = currentBitfield;
        }

        public int Slot => this._slot;

        public int CurrentBitfield => this._currentBitfield;
    }
}
