using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

using static Torverex.Dali.DaliMethods;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Configuration of a standard DALI control gear (ballast) of the line, with its group
    /// membership.
    /// </summary>
    internal class LocalDeviceConfiguration : LocalLineDeviceConfiguration
    {
        #region Fields

        private readonly DaliInstancePropertyContainer _properties = new DaliInstancePropertyContainer();

        #endregion

        #region Constructors

        public LocalDeviceConfiguration(byte shortAddress, Guid deviceId, DaliDeviceType deviceType)
            : this(DaliProtocolType.DaliStandard, shortAddress, deviceId, deviceType)
        {
        }

        protected LocalDeviceConfiguration(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType deviceType)
            : base(protocolType, shortAddress, 0xFF, deviceId, deviceType)
        {
            MemberInGroups = new UInt32TypedDaliInstanceProperty(_properties, DaliDevicePropertyIds.PropIdMemberOfGroups,
                DaliInstanceProperty.DaliInstancePropertyValueSource.SourcedFromConfiguration, DaliMethodIds.None, DaliMethodIds.None,
                0, 0, 0xFFFF, DaliInstanceProperty.DaliInstancePropertyValueReportingFrequencyType.OnChange, 0, false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Configured group membership, one bit a group.
        /// </summary>
        public UInt32TypedDaliInstanceProperty MemberInGroups { get; }

        #endregion

        #region Public methods

        /// <summary>
        /// Takes the group membership out of the configuration parameters.
        /// </summary>
        public void ApplyGroupParameters(List<DaliKeyValuePair> parameters)
        {
            var memberOfGroups = parameters?.Find(item => item.Key == DaliDevicePropertyIds.PropIdMemberOfGroups);
            if (memberOfGroups?.Value == null) return;

            MemberInGroups.Value = Convert.ToUInt32(memberOfGroups.Value);
        }

        #endregion
    }
}
