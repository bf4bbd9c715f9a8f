namespace Torverex.Dali
{
    using System;
    using System.Collections.Generic;
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

    /// <summary>
    /// A ballast as the system configures it (colour type, line and short address) together with the
    /// virtual groups it belongs to and the DALI groups that were worked out for it.
    /// </summary>
    internal sealed class VirtualCteBallast
    {
        #region Constructors

        public VirtualCteBallast(Guid deviceId, Guid lineId, DaliBallastColorType colorType, DaliProtocolType protocolType, byte shortAddress, string displayName)
        {
            DeviceId = deviceId;
            LineId = lineId;
            ColorType = colorType;
            ProtocolType = protocolType;
            ShortAddress = shortAddress;
            DisplayName = displayName ?? string.Empty;
        }

        #endregion

        #region Properties

        public Guid DeviceId { get; }

        public Guid LineId { get; set; }

        public DaliBallastColorType ColorType { get; set; }

        public DaliProtocolType ProtocolType { get; set; }

        /// <summary>
        /// Short address on the line, 255 when the ballast has none.
        /// </summary>
        public byte ShortAddress { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// The virtual groups the ballast belongs to.
        /// </summary>
        public HashSet<Guid> GroupIds { get; } = new HashSet<Guid>();

        /// <summary>
        /// DALI group membership worked out by the last solve, one bit a group.
        /// </summary>
        public uint CurrentMemberInGroupsConfig { get; set; }

        /// <summary>
        /// True when the real ballast's values were read after start.
        /// </summary>
        public bool ValuesInitialized { get; set; }

        #endregion
    }
}
