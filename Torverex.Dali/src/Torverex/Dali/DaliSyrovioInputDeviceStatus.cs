/*
 * Five single-bit status flags; bits 2 and 16 have no named member, so combinations stay within 0
 * to 109.
 */
using System;

namespace Torverex.Dali
{
    [Flags]
    public enum DaliSyrovioInputDeviceStatus
    {
        DeviceError = 1,
        SignalGenerationEnabled = 4,
        QuiescentModeEnabled = 8,
        MasterChannelInTheLoop = 32,
        MissingShortAddress = 64
    }
}
