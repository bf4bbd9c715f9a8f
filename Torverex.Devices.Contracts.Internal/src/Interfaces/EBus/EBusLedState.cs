/*
 * Special (0x03) equals On | Signal, so HasFlag(On) is also true for Special.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.EBus
{
    [Flags]
    public enum EBusLedState
    {
        Off = 0x00,
        On = 0x01,
        Signal = 0x02,
        Special = 0x03,
    }
}
