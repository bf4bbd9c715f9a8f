using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
    internal sealed class XA
    {
        public readonly HA K;
        public readonly DaliProtocolType ld;
        public readonly byte le;
        public readonly byte D;
        public readonly System.Guid lf;
        public readonly DaliDeviceType lg;
        public readonly List<DaliKeyValuePair> lh;
        public readonly Dictionary<byte, System.Tuple<DaliInputInstanceType, System.Guid>> li;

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
            this.K = kind;
            this.lg = deviceType;
            this.ld = protocolType;
            this.le = address;
            this.D = instance;
            this.lf = id;
            this.lh = properties;
            this.li = inputInstances;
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
