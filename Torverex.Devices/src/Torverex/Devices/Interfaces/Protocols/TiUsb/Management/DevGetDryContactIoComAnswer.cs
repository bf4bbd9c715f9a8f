/*
 * Hands the dry-contact input states gathered by DevGetDryContactIoComCommand to a TiUsbManager:
 * when executed, it passes the whole list to SetDigitalInputs.
 */
using System.Collections.Generic;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class DevGetDryContactIoComAnswer : TiUsbManagerComAnswer
    {
        private readonly TiUsbManager _dryContactThread;
        private readonly List<TiUsbManager.DigitalInputState> _keyValues;

        public DevGetDryContactIoComAnswer(TiUsbManager dryContactThread, List<TiUsbManager.DigitalInputState> keyValues)
        {
            _keyValues = keyValues;
            _dryContactThread = dryContactThread;
        }

        internal override void Execute()
        {
            // An empty list is dropped, and a null manager turns the call into a no-op through the
            // null-conditional.
            if(_keyValues.Count > 0)
                _dryContactThread?.SetDigitalInputs(_keyValues);
        }
    }
}
