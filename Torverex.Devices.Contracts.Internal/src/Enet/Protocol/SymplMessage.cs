using System;

namespace Torverex.Devices.Contracts.Internal.Enet.Protocol
{
    /// <summary>
    /// Implicit members continue from the last explicit value: ConfigIn is 0x01, LedSpecial 0x02,
    /// and Jogs 0x09 through Version 0x0D.
    /// </summary>
    public enum EBusPnv : byte
    {
        LedState = 0x00,
        ConfigIn,
        LedSpecial,
        ConfigOut = 0x08,
        Jogs,
        KeyPressed,
        KeyReleased,
        Ir,
        Version,
    }

    /// <summary>
    /// Values run in declaration order from Free = 0 to Locked = 9, so inserting a member shifts
    /// all later values.
    /// </summary>
    public enum EBusConnectionState : byte
    {
        Free      		,
        Unconnected		,
        Connecting		,
        Config			,
        Version			,
        Timeout			,
        Established		,
        New				,
        Fail			,
        Locked,
        // States of a station in the EBus status of an ECube controller: ready for use, and bound
        // to the controller.
        Ready,
        Bound
    }
}
