/*
 * Wraps one received eBus PNV data object for event handlers; the object is stored as passed and
 * exposed read-only.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.EBus
{
    public sealed class EBusDataReceivedEventArgs : EventArgs
    {
        private readonly IEBusPnvData _data;

        public EBusDataReceivedEventArgs(IEBusPnvData data)
        {
            _data = data;
        }

        public IEBusPnvData Data
        {
            get { return _data; }
        }
    }
}
