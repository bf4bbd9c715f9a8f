using System;

namespace Torverex.Fundamentals.Licensing;

/// <summary>
/// Software features that a licence can grant. The low bits follow the feature bank of the protection dongle (bit 0 Scheduler, bit 1 ContentExchange,
/// bit 2 GatewayCommunication), so dongle data converts directly.
/// </summary>
[Flags]
public enum LicensableFeatures : ulong {
    None                 = 0UL,
    Scheduler            = 1UL << 0,
    ContentExchange      = 1UL << 1,
    GatewayCommunication = 1UL << 2,
    BasicFeatures        = 1UL << 3,
    AutomationMqttClient = 1UL << 4,
    RuntimeCore          = 1UL << 5
}
