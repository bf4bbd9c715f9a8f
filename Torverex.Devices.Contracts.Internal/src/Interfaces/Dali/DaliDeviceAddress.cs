/*
 * Identifies a DALI device by line engine id, protocol type, short address and instance number,
 * with value equality over all four fields. ToString writes the slash-separated form that TryParse
 * reads back, and IsValid checks the three addressing parts but ignores the instance.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali
{
    public struct DaliDeviceAddress : IEquatable<DaliDeviceAddress>
    {
        private Guid _lineEngineId;
        public readonly DaliProtocolType ProtocolType;
        private byte _shortAddress;
        private byte _instanceNo;

        /// <summary>
        /// Empty line id, protocol None, short address 0 and instance 0xff; TryParse returns this
        /// on failure.
        /// </summary>
        public static readonly DaliDeviceAddress Empty = new DaliDeviceAddress(Guid.Empty, DaliProtocolType.None, 0, 0xff);
        public static readonly DaliDeviceAddress Instance = new DaliDeviceAddress(Guid.Empty, DaliProtocolType.None, 0, 0xff);

        public DaliDeviceAddress(Guid lineEngineId, DaliProtocolType protocolType, byte shortAddress, byte instanceNo = 0xff)
        {
            LineEngineId = lineEngineId;
            ProtocolType = protocolType;
            ShortAddress = shortAddress;
            InstanceNo = instanceNo;
        }

        public Guid LineEngineId
        {
            get { return _lineEngineId; }
            set { _lineEngineId = value; }
        }

        public byte ShortAddress
        {
            get { return _shortAddress; }
            set { _shortAddress = value; }
        }

        public byte InstanceNo
        {
            get { return _instanceNo; }
            set { _instanceNo = value; }
        }

        public bool IsValid
        {
            get
            {
                // Short addresses 0 to 63 pass, and 64 or more fail. A non-empty line id, a
                // non-None protocol and address 12 give true for any instance.
                return ProtocolType != DaliProtocolType.None && ShortAddress < 64 && LineEngineId != Guid.Empty;
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is DaliDeviceAddress && Equals((DaliDeviceAddress) obj);
        }

        public bool Equals(DaliDeviceAddress other)
        {
            return ShortAddress == other.ShortAddress && InstanceNo == other.InstanceNo && ProtocolType == other.ProtocolType && LineEngineId.Equals(other.LineEngineId);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-397 and xor chain wrap on overflow. It mixes the same
            // four fields that Equals compares, so equal addresses hash alike.
            unchecked
            {
                var hashCode = LineEngineId.GetHashCode();
                hashCode = (hashCode * 397) ^ (int) ProtocolType;
                hashCode = (hashCode * 397) ^ ShortAddress.GetHashCode();
                hashCode = (hashCode * 397) ^ InstanceNo.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            // Example: protocol 1, short address 12 and instance 255 give "<guid>/1/12/255", with
            // the protocol written as its integer.
            return $"{LineEngineId}/{(int)ProtocolType}/{ShortAddress}/{InstanceNo}";
        }

        public static bool operator ==(DaliDeviceAddress left, DaliDeviceAddress right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DaliDeviceAddress left, DaliDeviceAddress right)
        {
            return !left.Equals(right);
        }

        public static bool TryParse(string input, out DaliDeviceAddress result)
        {
            // input must not be null, since Split is called on it directly.
            string[] split = input.Split('/');
            if (split.Length >= 3 && split.Length <= 4)
            {
                Guid lineEngineId;
                int protocolNumber;
                byte shortAddress;
                var instanceNo = (byte)0xff;
                // The instance is parsed only when a fourth part exists; otherwise it keeps 0xff,
                // so "<guid>/1/12" yields instance 255. A non-numeric part, or a byte part above
                // 255, fails the whole parse, and the protocol number is cast without a range
                // check.
                if (Guid.TryParse(split[0], out lineEngineId) && int.TryParse(split[1], out protocolNumber) && byte.TryParse(split[2], out shortAddress)
                    && (split.Length != 4 || byte.TryParse(split[3], out instanceNo)))
                {
                    // Protocol 0 drops the parsed line id, short address and instance in favour of
                    // Empty's values in those fields, so "<guid>/0/12/3" still returns true.
                    if (protocolNumber == 0)
                    {
                        lineEngineId = Guid.Empty;
                        protocolNumber = 0;
                        shortAddress = 0;
                        instanceNo = 0xff;
                    }

                    result = new DaliDeviceAddress(lineEngineId, (DaliProtocolType) protocolNumber, shortAddress, instanceNo);
                    return true;
                }
            }

            result = Empty;
            return false;
        }
    }
}
