using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// The configuration that the system holds for one device of the line (which device id and type
    /// belong to a short address, and the configured property values).
    /// </summary>
    internal abstract class LocalLineDeviceConfiguration
    {
        #region Fields

        private readonly Dictionary<string, object> _propertyValues = new Dictionary<string, object>();

        #endregion

        #region Constructors

        protected LocalLineDeviceConfiguration(DaliProtocolType protocolType, byte shortAddress, byte instanceNo, Guid deviceId, DaliDeviceType deviceType)
        {
            ProtocolType = protocolType;
            ShortAddress = shortAddress;
            InstanceNo = instanceNo;
            DeviceId = deviceId;
            DeviceType = deviceType;
        }

        #endregion

        #region Properties

        public DaliProtocolType ProtocolType { get; }

        public byte ShortAddress { get; }

        public byte InstanceNo { get; }

        public Guid DeviceId { get; set; }

        public DaliDeviceType DeviceType { get; set; }

        /// <summary>
        /// Configured property values, by property id.
        /// </summary>
        public IReadOnlyDictionary<string, object> PropertyValues => _propertyValues;

        #endregion

        #region Public methods

        /// <summary>
        /// Takes the configured values of the parameters; the device type is taken over when one is
        /// given.
        /// </summary>
        public virtual void SetPropertyValuesFromKeyValueMap(DaliDeviceType deviceType, List<DaliKeyValuePair> parameters)
        {
            if (deviceType != DaliDeviceType.Undefined) DeviceType = deviceType;

            if (parameters == null) return;

            foreach (var parameter in parameters)
            {
                if (parameter?.Key == null) continue;

                _propertyValues[parameter.Key] = parameter.Value;
            }
        }

        public bool TryGetPropertyValue(string propertyId, out object value)
        {
            return _propertyValues.TryGetValue(propertyId, out value);
        }

        #endregion
    }
}
