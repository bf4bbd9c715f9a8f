/*
 * Flags enum giving each of eight status conditions its own bit, from 1 to 128, so any combination
 * fits within 0 to 255.
 */
using System;

namespace Torverex.Dali
{
    [Flags]
    public enum DaliBallastDeviceStatus
    {
        ControlGearFailure = 1,
        LampFailure = 2,
        ArcPowerOn = 4,
        LimitError = 8,
        FadeRunning = 16,
        ResetState = 32,
        AddressMissing = 64,
        PowerCycleSeen = 128
    }
}
