using System;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Functions a master asks for when it connects to an ECube controller.
    /// </summary>
    [Flags]
    public enum ECubeCapabilities : uint
    {
        None = 0,
        Dmx = 1
    }
}
