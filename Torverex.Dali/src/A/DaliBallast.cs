/*
 * Holds one DALI ballast's identity (protocol type, short address, channel number, device id and
 * device type) and the TH property set built over it, into which the constructor registers a
 * memory-bank property. Incoming key-value pairs enter through ApplyProperties, which hands each
 * one to the virtual ApplyProperty. The base ApplyProperty looks the key up in the property set,
 * filters the value by runtime type and writes it. Setting Owner forwards the new owner to the
 * property set, and Dispose disposes that set once. Subclasses override ApplyProperty and
 * OnPropertyChanged to add their own behaviour.
 */
namespace A
{
    /// <summary>
    /// Common base of a DALI ballast holding its device properties
    /// </summary>
    internal class DaliBallast : CW, System.IDisposable
    {
        /// <summary>
        /// Changed only through the Owner setter, which also hands the new value to Properties.
        /// </summary>
        private EW owner;
        /// <summary>
        /// Guards Dispose so Properties is disposed at most once, however often Dispose is called.
        /// </summary>
        private bool disposed;
        public Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastDimmingCurveType DimmingCurve;
        /// <summary>
        /// Created in the constructor and registered in Properties under PropIdMemoryBanks.
        /// </summary>
        public DW MemoryBanks;
        private readonly byte channelNo;
        private readonly TH properties;
        private readonly Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType protocolType;
        private System.Guid deviceId;
        private Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType deviceType;
        private readonly byte shortAddress;

        /// <summary>
        /// Resolved once, when the type is initialised, through QBY.K.
        /// </summary>
        public static readonly string TypeKey = QBY.K(8809);

        /// <summary>
        /// Creates a new ballast
        /// </summary>
        /// <param name="protocolType">Protocol type</param>
        /// <param name="shortAddress">Short address</param>
        /// <param name="channelNo">Channel number</param>
        /// <param name="deviceId">Device id</param>
        /// <param name="deviceType">Device type</param>
        internal DaliBallast(Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType protocolType, byte shortAddress, byte channelNo, System.Guid deviceId, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType deviceType)
        {
            this.protocolType = protocolType;
            DeviceId = deviceId;
            DeviceType = deviceType;
            // Must come before MemoryBanks is built, because the DW constructor receives
            // Properties and would otherwise get null.
            properties = new TH(this);
            this.shortAddress = shortAddress;
            this.channelNo = channelNo;
            MemoryBanks = new DW(Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdMemoryBanks, LH.QH.K, UX.EX.None, UX.EX.None, "", LH.XH.K, 0u, true, byte.MaxValue, null);
        }

        /// <summary>
        /// Disposes this ballast
        /// </summary>
        public virtual void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Properties.Dispose();
        }

        public byte ChannelNo
        {
            get { return channelNo; }
        }

        public TH Properties
        {
            get { return properties; }
        }

        public Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType ProtocolType
        {
            get { return protocolType; }
        }

        public System.Guid DeviceId
        {
            get { return deviceId; }
            set { deviceId = value; }
        }

        public Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType DeviceType
        {
            get { return deviceType; }
            // The protected setter lets subclasses change the type after construction.
            protected set { deviceType = value; }
        }

        public byte ShortAddress
        {
            get { return shortAddress; }
        }

        public EW Owner
        {
            get { return owner; }
            set
            {
                // Comparing as object checks reference identity and bypasses any == overload on
                // EW. Assigning the same owner again, including null to null, returns without
                // touching Properties.
                if ((object)owner == (object)value) return;
                owner = value;
                Properties.set_D(owner);
            }
        }

        /// <summary>
        /// Fires when one of the current device settings changes
        /// </summary>
        /// <param name="e">Event arguments</param>
        public virtual void OnPropertyChanged(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDevicePropertyEventArgs e)
        {
        }

        public void AttachProperty(LH property)
        {
        }

        public void DetachProperty(LH property)
        {
        }

        /// <summary>
        /// Applies a single key value pair to the matching property
        /// </summary>
        protected virtual void ApplyProperty(Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastDimmingCurveType dimmingCurve, TH propertySet, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliKeyValuePair pair)
        {
            LH property;
            // Keys with no registered property are ignored without any error.
            if (!propertySet.Properties.TryGetValue(pair.Key, out property)) return;
            object value = pair.Value;
            // Only these runtime types are written. A boxed bool, short or float fails the test;
            // for example 1.5f is a float, not a double, so it is dropped.
            bool supported = value is byte || value is int || value is uint || value is long || value is ulong || value is double || value is string || value is System.Guid;
            if (!supported) return;
            if (value is double)
            {
                FI levelProperty = property as FI;
                if (levelProperty != null)
                {
                    levelProperty.set_L((double)value);
                }
                else
                {
                    property.I((double)value);
                }
            }
            else
            {
                property.I(value);
            }
            // After the group-membership value is written, L is called with LH.HH.M and the
            // property's current get_P() result.
            if (pair.Key == Torverex.Dali.DaliDevicePropertyIds.PropIdMemberOfGroups)
            {
                property.L(LH.HH.M, property.get_P());
            }
        }

        /// <summary>
        /// Applies a list of key value pairs to the properties
        /// </summary>
        internal void ApplyProperties(Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model.DaliBallastDimmingCurveType dimmingCurve, System.Collections.Generic.List<Torverex.Devices.Contracts.Internal.Dali.Engine.DaliKeyValuePair> pairs)
        {
            // A null list does nothing, and so does an empty one.
            if (pairs == null) return;
            foreach (Torverex.Devices.Contracts.Internal.Dali.Engine.DaliKeyValuePair pair in pairs)
            {
                // Virtual dispatch lets a subclass override see every pair. dimmingCurve is passed
                // through unchanged.
                ApplyProperty(dimmingCurve, Properties, pair);
            }
        }
    }
}
