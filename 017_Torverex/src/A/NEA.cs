using System.Collections.Generic;
using Torverex.Dali.Engine;

namespace A
{
    /// <summary>
    /// Immutable result of an enumeration step: the outcome code, the protocol, a short address, an
    /// id, a device type and a list of key/value pairs.
    /// </summary>
    internal sealed class NEA
    {
        /* Enumeración con los diferentes valores que puede retornar el proceso de enumeración */
        public enum SEA : int
        {
            H = 0,
            E = 1,
            I = 2,
            K = 3,
            F = 4,
            U = 5,
            T = 6,
            Q = 7,
            M = 8
        }

        public readonly SEA H;
        public readonly Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType lx;
        public readonly byte ly;
        public readonly System.Guid lz;
        public readonly Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType ma;
        public readonly List<Torverex.Devices.Contracts.Internal.Dali.Engine.DaliKeyValuePair> mb;

        public NEA(SEA result, Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType protocol, byte insaddr, System.Guid id, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType deviceType, List<Torverex.Devices.Contracts.Internal.Dali.Engine.DaliKeyValuePair> dtrList)
        {
            H = result;
            ma = deviceType;
            lx = protocol;
            ly = insaddr;
            lz = id;
            // The list is stored by reference, so later changes by the caller show up here.
            mb = dtrList;
        }
    }
}
