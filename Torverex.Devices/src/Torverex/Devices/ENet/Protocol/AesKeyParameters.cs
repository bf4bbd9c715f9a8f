using System;
using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// The two session values of the local device from which the ECube session secrets are
    /// derived: the private <see cref="Key"/> and the public <see cref="Iv"/>.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AesKeyParameters
    {
        public uint Key;
        public uint Iv;
    }
}
