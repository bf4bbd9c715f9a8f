/*
 * Carries a single unsigned 32-bit value for an eBus endpoint event, fixed at construction and
 * exposed read-only.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.EBus
{
    public sealed class EBusEndpointEventArgs : EventArgs
    {
        private readonly uint _data;

        public EBusEndpointEventArgs(uint data)
        {
            _data = data;
        }

        public uint Data
        {
            get { return _data; }
        }
    }
}
