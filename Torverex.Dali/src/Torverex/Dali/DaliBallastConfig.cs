/*
 * Holds the configuration of one DALI device address: protocol, short address, device id, device
 * type and a Dal.Properties collection owned by this object. A DaliLineConfig attaches itself
 * through LineConfig, and the setter passes that link on to the property collection. Save takes a
 * list of key/value pairs and writes each numeric value into the property with the same id. Keys
 * with no matching property and non-numeric values are skipped without notice. Dispose disposes
 * the property collection once.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Dali
{
    internal class DaliBallastConfig : DaliConfig, IDisposable
    {
        #region Fields
        public static readonly string DaliGlobalPluginTypeId = "{9cce434b-deee-4daf-9778-2357ba4a54ea}";
        /// <summary>
        /// Guards Dispose so the property collection is disposed at most once.
        /// </summary>
        private bool _isDisposed = false;
        /// <summary>
        /// Stays null until DaliLineConfig.AddDaliBallastConfig sets it. DeleteDaliBallastConfig
        /// and Clear set it back to null.
        /// </summary>
        private DaliLineConfigBase _lineConfig = null;
        public Model.DaliBallastDimmingCurveType DimCurve;
        private readonly Dal.Properties _properties;
        private readonly DaliProtocolType _protocolType;
        private Guid _deviceId = Guid.Empty;
        private DaliDeviceType _deviceType;
        private readonly byte _shortAddress;
        #endregion Fields

        #region Constructors
        internal DaliBallastConfig(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType deviceType) : base()
        {
            _protocolType = protocolType;
            _deviceId = deviceId;
            _deviceType = deviceType;
            // The base constructor body runs before any derived constructor body, so this
            // collection already exists when DaliSyrovioInputDeviceConfig passes Properties to
            // each property it creates.
            _properties = new Dal.Properties(this);
            _shortAddress = shortAddress;
        }
        #endregion Constructors

        #region Methods
        public virtual void Dispose()
        {
            // A repeated call returns here, so Properties.Dispose runs only on the first call.
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            _properties.Dispose();
        }
        #endregion Methods

        #region Properties
        public Dal.Properties Properties
        {
            get { return _properties; }
        }
        public DaliProtocolType ProtocolType
        {
            get { return _protocolType; }
        }
        public Guid DeviceId
        {
            get { return _deviceId; }
            // The setter is public, and DaliLineConfig.LookupConfig matches configs on this value.
            set { _deviceId = value; }
        }
        public DaliDeviceType DeviceType
        {
            get { return _deviceType; }
            protected set { _deviceType = value; }
        }
        public byte ShortAddress
        {
            get { return _shortAddress; }
        }
        public DaliLineConfigBase LineConfig
        {
            get { return _lineConfig; }
            set
            {
                // Assigning the same line config again is a no-op and does not touch Properties.
                if (ReferenceEquals(_lineConfig, value))
                {
                    return;
                }
                _lineConfig = value;
                // Keeps the property collection pointing at the same line config as this object,
                // including null when the config is detached.
                Properties.LineConfig = _lineConfig;
            }
        }
        #endregion Properties

        #region Virtual And Template Methods
        /// <summary>
        /// Empty hook that derived classes can override.
        /// </summary>
        public virtual void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
        }
        #endregion Virtual And Template Methods

        #region Internal Methods

        public void OnPropertyModified(Dal.Property e)
        {
        }

        public void OnPropertyModifying(Dal.Property e)
        {
        }

        /// <summary>
        /// Writes one key/value pair into the property that has the same id. This base body reads
        /// only the properties and the pair; it does not read the dimming curve argument.
        /// </summary>
        protected virtual void Save(Model.DaliBallastDimmingCurveType ballastDimCurve, Dal.Properties properties, Engine.DaliKeyValuePair keyValuePair)
        {
            Dal.Property property;
            string propId = keyValuePair.Key;
            // A key with no matching property is ignored.
            if (!properties.Properties.TryGetValue(propId, out property))
            {
                return;
            }
            // Only byte, int, uint, long, ulong and double values get past this check. For
            // example, a string or float value leaves the property unchanged.
            if (!(keyValuePair.Value is byte ||
                keyValuePair.Value is int ||
                keyValuePair.Value is uint ||
                keyValuePair.Value is long ||
                keyValuePair.Value is ulong ||
                keyValuePair.Value is double))
            {
                return;
            }
            // A double goes to a LevelProperty through its typed Value setter. For any other
            // property it goes through SetValue(double).
            if (keyValuePair.Value is double)
            {
                if (property is Dal.LevelProperty levelProperty)
                {
                    levelProperty.Value = (double)keyValuePair.Value;
                }
                else
                {
                    property.SetValue((double)keyValuePair.Value);
                }
            }
            else
            {
                // Integer values are passed on as the boxed object, without conversion.
                property.SetValue(keyValuePair.Value);
            }
            // The group-membership property is also marked Synchronized, using the value it holds
            // after the write.
            if (keyValuePair.Key == DaliDevicePropertyIds.PropIdMemberOfGroups)
            {
                property.UpdateState(Dal.PropertyStates.Synchronized, property.Value);
            }
        }

        internal void Save(Model.DaliBallastDimmingCurveType ballastDimCurve, List<Engine.DaliKeyValuePair> devicePropertyValues)
        {
            // A null list does nothing.
            if (devicePropertyValues == null)
            {
                return;
            }
            // Pairs are applied in list order. When a key appears more than once, the last pair
            // for that key is written last.
            foreach (Engine.DaliKeyValuePair devicePropertyValue in devicePropertyValues)
            {
                Save(ballastDimCurve, Properties, devicePropertyValue);
            }
        }
        #endregion Internal Methods
    }
}
