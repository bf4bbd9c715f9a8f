/*
 * Bit flags for receive errors on serial data. They combine, so FrameError | Break is 0x05.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Enet.Protocol
{
    [Flags]
    public enum SerialRxDataFlags : byte
    {
        None = 0x00,
        FrameError = 0x01,
        ParityError = 0x02,
        Break = 0x04
    }
}
