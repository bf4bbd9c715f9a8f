using System;
using Torverex.Contracts.Internal.EventArgs;

namespace Torverex.Sympholight.EDmx
{
    /// <summary>
    /// The number of DMX credits the licence provides. It is 0 until the core passes on the
    /// credits of the licence; without a licence it stays 0, so no universe gets a credit.
    /// </summary>
    public sealed class DmxCreditSettings
    {
        private int _dmxCredits;

        /// <summary>
        /// The number of DMX credits of the licence.
        /// </summary>
        public int DmxCredits
        {
            get => _dmxCredits;
            set
            {
                // Raised only on a real change, with the old and the new count.
                if (_dmxCredits == value)
                    return;
                var oldValue = _dmxCredits;
                _dmxCredits = value;
                DmxCreditsChanged?.Invoke(this, new ValueChangedEventArgs<int>(oldValue, value));
            }
        }

        /// <summary>
        /// Event that fires when the number of DMX credits of the licence changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<int>> DmxCreditsChanged;
    }
}
