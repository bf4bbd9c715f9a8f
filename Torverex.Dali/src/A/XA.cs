/*
 * Holds one DALI device entry, with its kind, protocol, address, instance, id, device type,
 * properties and input instances, in fields that only the constructor sets.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
    internal sealed class XA
    {
        public readonly HA Kind;
        public readonly DaliProtocolType ProtocolType;
        public readonly byte Address;
        public readonly byte Instance;
        public readonly System.Guid Id;
        public readonly DaliDeviceType DeviceType;
        public readonly List<DaliKeyValuePair> Properties;
        /// <summary>
        /// Each byte key maps to a pair of an input instance type and a Guid.
        /// </summary>
        public readonly Dictionary<byte, System.Tuple<DaliInputInstanceType, System.Guid>> InputInstances;

        public XA(
            HA kind,
            DaliProtocolType protocolType,
            byte address,
            byte instance,
            System.Guid id,
            DaliDeviceType deviceType,
            Dictionary<byte, System.Tuple<DaliInputInstanceType, System.Guid>> inputInstances,
            List<DaliKeyValuePair> properties)
        {
            this.Kind = kind;
            this.DeviceType = deviceType;
            this.ProtocolType = protocolType;
            this.Address = address;
            this.Instance = instance;
            this.Id = id;
            // Readonly fixes only these references: the list and dictionary are kept as passed in,
            // not copied, so any caller that still holds them can change what this object sees.
            this.Properties = properties;
            this.InputInstances = inputInstances;
        }

        public enum HA
        {
            K,
            D,
            M,
            S,
            O,
            J,
            F,
            N,
            V
        }
    }
}
