/*
 * Leaf level of the group mapping tree: a line id with the device addresses mapped onto it. The
 * address record is immutable and holds the line engine id, protocol type, address type and the
 * raw address byte.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Groups
{
    internal class DaliLineMapping
    {
        public readonly Guid LineId;
        public readonly List<DaliMappedAddress> DeviceAddresses = new List<DaliMappedAddress>();

        public DaliLineMapping(Guid lineId)
        {
            LineId = lineId;
        }
    }

    internal class DaliMappedAddress
    {
        public readonly Guid LineEngineId;
        public readonly DaliProtocolType ProtocolType;
        public readonly DaliAddressType AddressType;
        public readonly byte Address;

        public DaliMappedAddress(Guid lineEngineId, DaliProtocolType protocolType, DaliAddressType addressType, byte address)
        {
            LineEngineId = lineEngineId;
            ProtocolType = protocolType;
            AddressType = addressType;
            Address = address;
        }
    }
}
