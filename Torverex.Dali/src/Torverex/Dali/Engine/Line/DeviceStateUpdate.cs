using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Says which device values a transaction changed, so that the engine reads them back from the
    /// addressed devices once the transaction is done.
    /// </summary>
    internal sealed class DeviceStateUpdate
    {
        #region Enums

        public enum UpdateType
        {
            ActualLevel,
            ActualLevelChanging,
            ActualLevelDt8,
            MaxLevel,
            MinLevel,
            Color,
            ColorRgb
        }

        #endregion

        #region Constructors

        public DeviceStateUpdate(DaliProtocolType protocolType, DaliAddressType addressType, byte address, UpdateType type)
        {
            ProtocolType = protocolType;
            AddressType = addressType;
            Address = address;
            Type = type;
        }

        #endregion

        #region Properties

        public DaliProtocolType ProtocolType { get; }

        public DaliAddressType AddressType { get; }

        public byte Address { get; }

        public UpdateType Type { get; }

        #endregion
    }
}
