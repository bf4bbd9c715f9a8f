using System.Collections.Generic;
using Torverex.Dali.Engine;

namespace A
{
    /// <summary>
    /// Immutable result of an enumeration step: the outcome code, the protocol, a short address, an
    /// id, a device type and a list of key/value pairs.
    /// </summary>
    internal sealed class EnumerationResult
    {
        /* Enumeración con los diferentes valores que puede retornar el proceso de enumeración */
        public enum Outcome : int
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

        public readonly Outcome Result;
        public readonly Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType ProtocolType;
        public readonly byte ShortAddress;
        public readonly System.Guid Id;
        public readonly Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType DeviceType;
        public readonly List<Torverex.Devices.Contracts.Internal.Dali.Engine.DaliKeyValuePair> DtrList;

        public EnumerationResult(Outcome result, Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType protocol, byte insaddr, System.Guid id, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType deviceType, List<Torverex.Devices.Contracts.Internal.Dali.Engine.DaliKeyValuePair> dtrList)
        {
            Result = result;
            DeviceType = deviceType;
            ProtocolType = protocol;
            ShortAddress = insaddr;
            Id = id;
            // The list is stored by reference, so later changes by the caller show up here.
            DtrList = dtrList;
        }
    }
}
