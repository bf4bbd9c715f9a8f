/*
 * Models one addressable DALI bus device as an abstract base. It keeps the device's addresses, DTR
 * registers and identity values as property objects registered in one OW collection, and offers
 * byte and 24-bit views of them for derived classes that handle bus frames. The protected
 * commissioning helpers (Randomise, IsRandomAddressAtMost, Withdraw, ProgramShortAddress,
 * VerifyShortAddress, QueryShortAddress) are each gated by a time-limited initialisation state.
 * Changes to State and IsMissing are pushed to the optional ZCA listener, while the Silently
 * setters bypass that notification. CopyFrom takes property values from an LEA source and marks
 * the device as imported.
 */
#nullable enable
namespace A
{
    using System;
    using System.Collections.Generic;
    using Torverex.Base.Utils;
    using Torverex.Dali;
    using Torverex.Dali.Engine;
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

    /// <summary>
    /// Disposal releases only the property collection and detaches the parent; bus handling,
    /// connection, reset, initialisation and periodic update are left to derived classes.
    /// </summary>
    internal abstract class NBA : LCA, IDisposable
    {
        public enum ResponseLevel : byte
        {
            None = 0,
            Low = 1,
            Medium = 2,
            High = 3,
        }

        /// <summary>
        /// Withdrawn is reachable only from Enabled through the Initialisation setter, and any
        /// state reads as Disabled once the 15-minute window started by Enabled has passed.
        /// </summary>
        public enum InitialisationState
        {
            Disabled = 0,
            Enabled = 1,
            Withdrawn = 2
        }

        /// <summary>
        /// Starts at uint.MaxValue, which is above the 0xFFFFFF limit of the random-address
        /// property, so it cannot equal a stored random address until OnPropertyEvent records a
        /// confirmed value.
        /// </summary>
        public uint ConfirmedRandomAddress;
        /// <summary>
        /// Absolute deadline on the HighResolutionCounter microsecond scale, set by SetExpiry; it
        /// is 0 until then.
        /// </summary>
        public long ExpiryMicros;
        public int Tag;
        /// <summary>
        /// Shared by every instance, so the random addresses drawn by Randomise come from one
        /// sequence for all devices.
        /// </summary>
        public static readonly Random RandomGenerator = new Random();
        public static int InstanceCounter = 1;
        private bool isMissing;
        /// <summary>
        /// Microsecond counter value after which the Initialisation getter falls back to Disabled;
        /// it stays 0 until Enabled is first set.
        /// </summary>
        private long initialisationExpiry;
        private NBA.InitialisationState initialisationState;
        private TBA memoryBanks;
        private ZCA? listener;
        private DaliDeviceState state;
        private bool isMarked;
        private bool disposed;
        private bool isStandardOnline;
        private bool isImported;
        private bool initPropsByReadingFromDevice;
        private Guid deviceId;
        private DaliDeviceType deviceType;
        private KZ shortAddressProperty;
        private GCA randomAddressProperty;
        private GCA searchAddressProperty;
        private KZ dtr0Property;
        private KZ dtr1Property;
        private KZ dtr2Property;
        private UCA gtinProperty;
        private XZ firmwareMajorProperty;
        private XZ firmwareMinorProperty;
        private UCA idProperty;
        private KZ versionNoProperty;
        private GCA argbVisualizationProperty;
        private KZ valuesInitializedProperty;
        private KZ statusProperty;
        private readonly DaliDeviceAddress daliDeviceAddress;
        private readonly bool isSimulatorDevice;
        private readonly Queue<BBA> updateJobQueue;
        private readonly OW properties;
        private readonly DaliProtocolType protocolType;
        private DaliBallastDimmingCurveType currentDimmingCurve;
        private bool isScanConfirmed;
        private ECA? parent;

        protected NBA(DaliProtocolType protocolType, byte shortAddress, uint randomAddress, Guid deviceId, DaliDeviceState curState, bool curMissing, bool isSimulatorDevice, DaliDeviceType curDeviceType)
        {
            // protocolType is assigned first, so IsStandardOnline is computed against the given protocol.
            this.protocolType = protocolType;
            // Set through the property so IsStandardOnline is derived; the listener is still null
            // here, so no notification goes out and the null-conditional call never evaluates
            // StoredShortAddress, whose property object is created further down.
            State = curState;
            isMissing = curMissing;
            // The deviceId argument goes only into DaliDeviceAddress; the DeviceId property starts
            // empty until it is assigned or copied by CopyFrom.
            DeviceId = Guid.Empty;
            daliDeviceAddress = new DaliDeviceAddress(deviceId, protocolType, shortAddress);
            IsImported = false;
            isMarked = false;
            DeviceType = curDeviceType;
            IsScanConfirmed = false;
            ExpiryMicros = 0L;
            ConfirmedRandomAddress = uint.MaxValue;
            updateJobQueue = new Queue<BBA>();
            // The MemoryBanks setter also points the new TBA's RelatedDevice back at this device.
            MemoryBanks = new TBA(this);
            properties = new OW(this);
            this.protocolType = protocolType;
            this.isSimulatorDevice = isSimulatorDevice;
            initialisationState = NBA.InitialisationState.Disabled;
            // Every property object registers with Properties, so the collection must exist first.
            // Byte-valued ones accept 0 to 255, and the short address starts at the constructor's
            // value, where 255 is the value MatchesUnassigned and QueryShortAddress treat as
            // unassigned.
            PropObjShortAddress = new KZ(Properties, DaliDevicePropertyIds.PropIdShortAddress, HZ.NW.H, VN.JN.H, VN.JN.H, shortAddress, 0, 255, HZ.SW.E, 0U, false);
            // Random and search addresses are 24-bit, hence the 0xFFFFFF upper limit that the
            // H/M/L byte accessors below rely on.
            PropObjRandomAddress = new GCA(Properties, DaliDevicePropertyIds.PropIdRandomAddress, HZ.NW.H, VN.JN.H, VN.JN.H, randomAddress, 0U, 0xFFFFFFU, HZ.SW.E, 0U, false);
            PropObjSearchAddress = new GCA(Properties, DaliDevicePropertyIds.PropIdSearchAddress, HZ.NW.H, VN.JN.H, VN.JN.H, 0U, 0U, 0xFFFFFFU, HZ.SW.H, 0U, false);
            PropObjDtr0 = new KZ(Properties, DaliDevicePropertyIds.PropIdDtr0, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 255, HZ.SW.H, 0U, false);
            PropObjDtr1 = new KZ(Properties, DaliDevicePropertyIds.PropIdDtr1, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 255, HZ.SW.H, 0U, false);
            PropObjDtr2 = new KZ(Properties, DaliDevicePropertyIds.PropIdDtr2, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 255, HZ.SW.H, 0U, false);
            PropObjVersionNo = new KZ(Properties, DaliDevicePropertyIds.PropIdVersionNo, HZ.NW.H, VN.JN.H, VN.JN.H, 1, 0, 255, HZ.SW.E, 0U, true);
            PropObjArgbVisualization = new GCA(Properties, DaliDevicePropertyIds.PropIdArgbVisualization, HZ.NW.H, VN.JN.H, VN.JN.H, unchecked(0xff000000), 0U, uint.MaxValue, HZ.SW.H, 0U, true);
            PropObjValuesInitialized = new KZ(Properties, DaliDevicePropertyIds.PropIdValuesInitialized, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 3, HZ.SW.H, 0U, true);
            PropObjGtin = new UCA(Properties, DaliDevicePropertyIds.PropIdGtin, HZ.NW.H, VN.JN.H, VN.JN.H, 0UL, 0UL, 0UL, HZ.SW.H, 0U, 0, 3, 6, false);
            PropObjFirmwareMajor = new XZ(Properties, DaliDevicePropertyIds.PropIdFirmwareMajor, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 255, HZ.SW.H, 0U, 0, 9, false);
            PropObjFirmwareMinor = new XZ(Properties, DaliDevicePropertyIds.PropIdFirmwareMinor, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 255, HZ.SW.H, 0U, 0, 10, false);
            PropObjId = new UCA(Properties, DaliDevicePropertyIds.PropIdId, HZ.NW.H, VN.JN.H, VN.JN.H, 0UL, 0UL, ulong.MaxValue, HZ.SW.H, 0U, 0, 11, 4, false);
            // Only a non-zero random address from the caller switches the random-address property
            // from its constructed HZ.NW.H state to HZ.NW.K; with 0 it keeps H.
            if (randomAddress != 0)
            {
                PropObjRandomAddress.set_O(HZ.NW.K);
            }
        }

        /// <summary>
        /// MarkCollision has the same ref busFaultChanged parameter and clears it when it flags a
        /// collision.
        /// </summary>
        public abstract bool HandleBus(EZ bus, ECA powerSupply, ref bool busFaultChanged);

        public abstract void Connect(ECA powerSupply);

        public abstract void OnMarkedChanged(bool value);

        internal abstract void ResetDevice();

        internal abstract void InitializeDevice();

        internal abstract void Update(long timestamp, bool force);

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Guarded by the disposed flag, so repeated calls do nothing. The property collection is
        /// disposed only when disposing is true, while the parent link is dropped in either case.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (disposing)
                {
                    Properties.Dispose();
                }
                Parent = null;
            }
        }

        /// <summary>
        /// OnImportedChanged fires only on an actual change, so setting the same value twice raises
        /// it once; CopyFrom sets this to true.
        /// </summary>
        public bool IsImported
        {
            get => isImported;
            internal set
            {
                if (isImported == value)
                {
                    return;
                }
                isImported = value;
                OnImportedChanged(isImported);
            }
        }

        public bool InitPropsByReadingFromDevice
        {
            get => initPropsByReadingFromDevice;
            set => initPropsByReadingFromDevice = value;
        }
        public Guid DeviceId
        {
            get => deviceId;
            set => deviceId = value;
        }

        public DaliDeviceAddress DaliDeviceAddress
        {
            get
            {
                return daliDeviceAddress;
            }
        }

        /// <summary>
        /// Reference comparison skips reassigning the same listener; a new one, or null, is also
        /// handed to the property collection through set_E.
        /// </summary>
        public ZCA? Listener
        {
            get => listener;
            set
            {
                if (ReferenceEquals(listener, value))
                {
                    return;
                }
                listener = value;
                Properties.set_E(listener);
            }
        }

        public bool IsOnline
        {
            get => state == DaliDeviceState.Online;
        }

        /// <summary>
        /// On a real change the setter first recomputes IsStandardOnline, which is true only for
        /// DaliStandard devices that are Online. It then reports protocol, stored short address,
        /// state, missing flag, import flag, id and type to the listener. SetStateSilently changes
        /// the field without either step.
        /// </summary>
        public DaliDeviceState State
        {
            get => state;
            internal set
            {
                if (state == value)
                {
                    return;
                }
                state = value;
                IsStandardOnline = (ProtocolType == DaliProtocolType.DaliStandard) && (state == DaliDeviceState.Online);
                listener?.E(ProtocolType, StoredShortAddress, state, isMissing, IsImported, DeviceId, DeviceType);
            }
        }

        /// <summary>
        /// OnMarkedChanged is abstract, so each derived device decides what marking does; it runs
        /// only when the value flips.
        /// </summary>
        public bool IsMarked
        {
            get => isMarked;
            set
            {
                if (isMarked != value)
                {
                    isMarked = value;
                    OnMarkedChanged(isMarked);
                }
            }
        }

        public DaliDeviceType DeviceType
        {
            get => deviceType;
            set => deviceType = value;
        }

        public KZ PropObjShortAddress
        {
            get => shortAddressProperty;
            protected set => shortAddressProperty = value;
        }

        public GCA PropObjRandomAddress
        {
            get => randomAddressProperty;
            protected set => randomAddressProperty = value;
        }

        public GCA PropObjSearchAddress
        {
            get => searchAddressProperty;
            protected set => searchAddressProperty = value;
        }

        public KZ PropObjDtr0
        {
            get => dtr0Property;
            protected set => dtr0Property = value;
        }

        public KZ PropObjDtr1
        {
            get => dtr1Property;
            protected set => dtr1Property = value;
        }

        public KZ PropObjDtr2
        {
            get => dtr2Property;
            protected set => dtr2Property = value;
        }

        public UCA PropObjGtin
        {
            get => gtinProperty;
            protected set => gtinProperty = value;
        }

        public XZ PropObjFirmwareMajor
        {
            get => firmwareMajorProperty;
            protected set => firmwareMajorProperty = value;
        }

        public XZ PropObjFirmwareMinor
        {
            get => firmwareMinorProperty;
            protected set => firmwareMinorProperty = value;
        }

        public UCA PropObjId
        {
            get => idProperty;
            protected set => idProperty = value;
        }

        public KZ PropObjVersionNo
        {
            get => versionNoProperty;
            protected set => versionNoProperty = value;
        }

        public GCA PropObjArgbVisualization
        {
            get => argbVisualizationProperty;
            protected set => argbVisualizationProperty = value;
        }

        public KZ PropObjValuesInitialized
        {
            get => valuesInitializedProperty;
            protected set => valuesInitializedProperty = value;
        }

        public KZ PropObjStatus
        {
            get => statusProperty;
            protected set => statusProperty = value;
        }

        public bool IsSimulatorDevice
        {
            get { return isSimulatorDevice; }
        }

        public Queue<BBA> UpdateJobQueue
        {
            get { return updateJobQueue; }
        }

        /// <summary>
        /// Reports true when no TBA is attached, so a missing TBA counts as already read.
        /// </summary>
        public bool AreMemoryBanksInitializedRead
        {
            get => MemoryBanks?.AreMemoryBanksInitializedRead ?? true;
        }

        public TBA MemoryBanks
        {
            get => memoryBanks;
            internal set
            {
                memoryBanks = value;
                memoryBanks.RelatedDevice = this;
            }
        }

        /// <summary>
        /// Expiry is checked lazily: the getter itself resets the state to Disabled once the
        /// counter reaches initialisationExpiry, so the timeout takes effect only on a read.
        /// Example: Enabled at counter T gives an expiry of T plus 15 minutes; a read at exactly
        /// that value already returns Disabled because the comparison is &gt;=.
        /// </summary>
        public NBA.InitialisationState Initialisation
        {
            get
            {
                if (HighResolutionCounter.MicrosValue >= initialisationExpiry)
                {
                    initialisationState = NBA.InitialisationState.Disabled;
                }
                return initialisationState;
            }
            // Enabled restarts the 15-minute window every time, even when already enabled;
            // Withdrawn is accepted only from Enabled and keeps the running window; Disabled is
            // taken unconditionally. The Withdrawn check reads the field, not the getter, so an
            // expired but unread Enabled can still move to Withdrawn, yet the next read reports
            // Disabled because the deadline has passed.
            internal set
            {
                if (value == NBA.InitialisationState.Disabled)
                {
                    initialisationState = value;
                    return;
                }
                if (value == NBA.InitialisationState.Enabled)
                {
                    initialisationState = value;
                    initialisationExpiry = HighResolutionCounter.AddMinutesToMicros(HighResolutionCounter.MicrosValue, 15L);
                    return;
                }
                if ((value == NBA.InitialisationState.Withdrawn) && (initialisationState == NBA.InitialisationState.Enabled))
                {
                    initialisationState = value;
                }
            }
        }

        public OW Properties
        {
            get => properties;
        }

        public DaliProtocolType ProtocolType
        {
            get => protocolType;
        }

        /// <summary>
        /// Falls back to 255, the unassigned value, while the property object is missing, so
        /// Matches and IsAddressed still work then.
        /// </summary>
        public byte ShortAddress
        {
            get => PropObjShortAddress == null ? (byte)255 : PropObjShortAddress.get_O();
        }

        /// <summary>
        /// Write-only; unlike StoredShortAddress it calls set_O with the value instead of O with
        /// HZ.NW.K, and it does nothing when no property object exists.
        /// </summary>
        public byte AssignedShortAddress
        {
            set
            {
                if (PropObjShortAddress == null)
                {
                    return;
                }
                PropObjShortAddress.set_O(value);
            }
        }

        public DaliBallastDimmingCurveType CurrentDimmingCurve
        {
            get => currentDimmingCurve;
            set => currentDimmingCurve = value;
        }

        public bool IsMissing
        {
            get => isMissing;
            set
            {
                if (isMissing == value)
                {
                    return;
                }
                isMissing = value;
                listener?.I(ProtocolType, StoredShortAddress, DeviceId, DeviceType, isMissing);
            }
        }

        /// <summary>
        /// Writes pass HZ.NW.K with the value; unlike ShortAddress this getter has no null
        /// fallback, so it needs the property object to exist.
        /// </summary>
        protected byte StoredShortAddress
        {
            get => PropObjShortAddress.get_O();
            set => PropObjShortAddress.O(value, HZ.NW.K, false);
        }

        protected uint RandomAddress
        {
            get => PropObjRandomAddress.get_O();
            set => PropObjRandomAddress.O(value, HZ.NW.K, false);
        }

        /// <summary>
        /// Byte views of the 24-bit random address. Example: 0x123456 reads as H 0x12, M 0x34, L
        /// 0x56; setting M to 0xAB keeps 0x120056 through the 0xff00ff mask and ORs in 0xAB00,
        /// giving 0x12AB56. The masks keep only 24 bits, so setting any byte also drops bits above
        /// bit 23.
        /// </summary>
        protected byte RandomAddressH
        {
            get => unchecked((byte)((PropObjRandomAddress.get_O() >> 16) & 0xff));
            set => PropObjRandomAddress.O((PropObjRandomAddress.get_O() & 0x00ffff) | (((uint)value) << 16), HZ.NW.K, false);
        }

        protected byte RandomAddressM
        {
            get => unchecked((byte)((PropObjRandomAddress.get_O() >> 8) & 0xff));
            set => PropObjRandomAddress.O((PropObjRandomAddress.get_O() & 0xff00ff) | (((uint)value) << 8), HZ.NW.K, false);
        }

        protected byte RandomAddressL
        {
            get => unchecked((byte)(PropObjRandomAddress.get_O() & 0xff));
            set => PropObjRandomAddress.O((PropObjRandomAddress.get_O() & 0xffff00) | (((uint)value)), HZ.NW.K, false);
        }

        protected uint SearchAddress
        {
            get => PropObjSearchAddress.get_O();
            set => PropObjSearchAddress.O(value, HZ.NW.K, false);
        }

        /// <summary>
        /// Same byte layout and masking as the random-address views, applied to the search address.
        /// </summary>
        protected byte SearchAddressH
        {
            get => unchecked((byte)((PropObjSearchAddress.get_O() >> 16) & 0xff));
            set => PropObjSearchAddress.O((PropObjSearchAddress.get_O() & 0x00ffff) | (((uint)value) << 16), HZ.NW.K, false);
        }

        protected byte SearchAddressM
        {
            get => unchecked((byte)((PropObjSearchAddress.get_O() >> 8) & 0xff));
            set => PropObjSearchAddress.O((PropObjSearchAddress.get_O() & 0xff00ff) | (((uint)value) << 8), HZ.NW.K, false);
        }

        protected byte SearchAddressL
        {
            get => unchecked((byte)(PropObjSearchAddress.get_O() & 0xff));
            set => PropObjSearchAddress.O((PropObjSearchAddress.get_O() & 0xffff00) | (((uint)value)), HZ.NW.K, false);
        }

        /// <summary>
        /// Each write passes HZ.NW.K along with the value, and InvalidateDtrs moves all three DTR
        /// properties to HZ.NW.I.
        /// </summary>
        internal byte Dtr0
        {
            get => PropObjDtr0.get_O();
            set => PropObjDtr0.O(value, HZ.NW.K, false);
        }

        internal byte Dtr1
        {
            get => PropObjDtr1.get_O();
            set => PropObjDtr1.O(value, HZ.NW.K, false);
        }

        internal byte Dtr2
        {
            get => PropObjDtr2.get_O();
            set => PropObjDtr2.O(value, HZ.NW.K, false);
        }

        internal bool IsScanConfirmed
        {
            get { return isScanConfirmed; }
            set { isScanConfirmed = value; }
        }

        internal ECA? Parent
        {
            get => parent;
            set => parent = value;
        }

        public bool IsStandardOnline
        {
            get => isStandardOnline;
            set
            {
                if (isStandardOnline == value)
                {
                    return;
                }
                isStandardOnline = value;
            }
        }

        public virtual void OnImportedChanged(bool value)
        {
        }

        /// <summary>
        /// Only a ValueConfirmed event for the random-address property carrying a UInt value
        /// updates ConfirmedRandomAddress; an override that does not call this base method loses
        /// that update.
        /// </summary>
        public virtual void OnPropertyEvent(DaliDevicePropertyEventArgs e)
        {
            if ((e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.ValueConfirmed)
                    && (e.PropertyId == DaliDevicePropertyIds.PropIdRandomAddress)
                    && (e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.UInt))
            {
                var newVal = (uint)e.Value;
                ConfirmedRandomAddress = newVal;
            }
        }

        /// <summary>
        /// Looks the target up by the incoming property's Id and passes the property to that
        /// entry's P; an Id with no registered property is dropped silently through the caught
        /// KeyNotFoundException.
        /// </summary>
        public void ApplyProperty(HZ property)
        {
            try
            {
                Properties.Properties[property.Id].P(property);
            }
            catch (KeyNotFoundException)
            {
            }
        }

        /// <summary>
        /// Base devices belong to no group, so IsAddressed never matches them by group unless a
        /// derived class overrides this.
        /// </summary>
        public virtual bool IsMemberOfGroup(byte groupNo)
        {
            return false;
        }

        public virtual void SetGroupMembership(byte groupNo, bool memberOf)
        {
        }

        /// <summary>
        /// Only 0 to 99 count as a real short address, so 255 never matches here; MatchesUnassigned
        /// covers that case.
        /// </summary>
        public bool HasShortAddress(byte shortAddress)
        {
            return (shortAddress <= 99) && (shortAddress == PropObjShortAddress.get_O());
        }

        /// <summary>
        /// True only when both the argument and the stored short address are 255.
        /// </summary>
        public bool MatchesUnassigned(byte shortAddress)
        {
            return (shortAddress == 255) && (shortAddress == PropObjShortAddress.get_O());
        }

        /// <summary>
        /// Anything above 99, including the unassigned 255, counts as invalid.
        /// </summary>
        public bool HasInvalidShortAddress()
        {
            return PropObjShortAddress.get_O() > 99;
        }

        /// <summary>
        /// DeviceId is copied before the property check, so it is taken over even when either side
        /// has no property collection. IsImported is set before copying, so OnImportedChanged runs
        /// while the properties still hold their old values. Only properties this device already
        /// has are copied, matched by Id, and OnCopiedFrom runs last.
        /// </summary>
        public void CopyFrom(LEA source)
        {
            if (source == null)
            {
                return;
            }
            DeviceId = source.DeviceId;
            var sourceProps = source.Properties;
            if (source.Properties == null || Properties == null)
            {
                return;
            }

            IsImported = true;
            foreach (var prop in Properties.E())
            {
                if (sourceProps.Properties.TryGetValue(prop.Id, out var sProp))
                {
                    CopyProperty(prop, sProp, true);
                }
            }

            OnCopiedFrom(source);

        }

        /// <summary>
        /// Returns false for a null side or mismatched Ids, and skips a source in HZ.NW.U state in
        /// all cases, or in HZ.NW.K state unless ignoreNotConfirmed is true. A copy also sets the
        /// source's own state to K, so a second call with ignoreNotConfirmed false on the same
        /// source returns false. With ignoreNotConfirmed the destination ends in HZ.NW.E, except
        /// group membership, which is set to K and gets an extra O call with HZ.VW.I and the value.
        /// </summary>
        public bool CopyProperty(HZ? destProp, HZ? sourceProp, bool ignoreNotConfirmed)
        {
            if (((destProp == null) || (sourceProp == null)) || (destProp.Id != sourceProp.Id))
            {
                return false;
            }
            if ((!ignoreNotConfirmed && (sourceProp.get_O() == HZ.NW.K)) || (sourceProp.get_O() == HZ.NW.U))
            {
                return false;
            }
            sourceProp.set_O(HZ.NW.K);
            destProp.S(sourceProp.get_V());
            if (ignoreNotConfirmed)
            {
                destProp.set_O(HZ.NW.E);
            }

            if (destProp.Id == DaliDevicePropertyIds.PropIdMemberOfGroups)
            {
                destProp.set_O(HZ.NW.K);
                destProp.O(HZ.VW.I, sourceProp.get_V());
            }

            return true;
        }

        /// <summary>
        /// A null frame returns false and leaves busFaultChanged untouched; otherwise the frame is
        /// flagged as a collision, busFaultChanged is cleared and true is returned.
        /// </summary>
        public static bool MarkCollision(DaliCommandFrame wf, ref bool busFaultChanged)
        {
            if (wf is null)
            {
                return false;
            }
            wf.ReflectionState = BusReflectionState.Collision;
            busFaultChanged = false;
            return true;
        }

        public virtual void HandlePropertyRead(HZ property)
        {
        }

        public virtual void HandlePropertyWrite(HZ property)
        {
        }

        /// <summary>
        /// Uses ShortAddress, so a device without a short-address property object matches 255.
        /// </summary>
        public bool Matches(DaliProtocolType protocolType, byte shortAddress)
        {
            return (this.ProtocolType == protocolType) && (shortAddress == ShortAddress);
        }

        /// <summary>
        /// A protocol mismatch rejects every address type. Single compares the short address, Group
        /// defers to IsMemberOfGroup, Broadcast matches, and any other DaliAddressType falls
        /// through to false.
        /// </summary>
        public bool IsAddressed(DaliProtocolType protocolType, DaliAddressType addressType, byte addressByte)
        {
            if (this.ProtocolType != protocolType) { return false; }

            switch (addressType)
            {
                case DaliAddressType.Single: if (addressByte == ShortAddress) { return true; } break;
                case DaliAddressType.Group: if (IsMemberOfGroup(addressByte)) { return true; } break;
                case DaliAddressType.Broadcast: return true;
            }
            return false;
        }

        protected void ChangeInitialisation(NBA.InitialisationState by)
        {
            Initialisation = by;
        }

        /// <summary>
        /// Acts only while Enabled; Random.Next excludes its upper bound, so the new address lies
        /// between 0 and 0xFFFFFE and 0xFFFFFF is never drawn.
        /// </summary>
        protected void Randomise()
        {
            if (Initialisation == NBA.InitialisationState.Enabled)
            {
                RandomAddress = Convert.ToUInt32(RandomGenerator.Next(0, 0xffffff));
            }
        }

        /// <summary>
        /// This and Withdraw both require Enabled, so a withdrawn device stops answering this
        /// comparison while ProgramShortAddress still accepts it. Example: random 0x000500 against
        /// a limit of 0x000800 gives true, against 0x000400 false.
        /// </summary>
        protected bool IsRandomAddressAtMost(uint checkWithLessOrEqualValue)
        {
            if ((Initialisation == NBA.InitialisationState.Enabled) && (PropObjRandomAddress.get_O() <= checkWithLessOrEqualValue))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires an exact random-address match; the Initialisation setter then moves Enabled to
        /// Withdrawn.
        /// </summary>
        protected void Withdraw(uint receivedRandomAddress)
        {
            if ((Initialisation == NBA.InitialisationState.Enabled) && (PropObjRandomAddress.get_O() == receivedRandomAddress))
            {
                Initialisation = NBA.InitialisationState.Withdrawn;
            }
        }

        /// <summary>
        /// Accepted in Enabled or Withdrawn state, and only by the device whose random address
        /// equals the received one; the new short address is written with set_O, not through
        /// StoredShortAddress.
        /// </summary>
        protected void ProgramShortAddress(uint receivedRandomAdr, byte receivedShortAdr)
        {
            if ((Initialisation == NBA.InitialisationState.Enabled) || (Initialisation == NBA.InitialisationState.Withdrawn))
            {
                if (receivedRandomAdr == PropObjRandomAddress.get_O())
                {
                    PropObjShortAddress.set_O(receivedShortAdr);
                }
            }
        }

        /// <summary>
        /// Returns 255 for a match and 0 both when initialisation is disabled and when the address
        /// differs, so callers cannot tell those two cases apart.
        /// </summary>
        protected byte VerifyShortAddress(byte searchShortAddress)
        {
            if (Initialisation == NBA.InitialisationState.Disabled)
            {
                return 0;
            }
            else
            {
                return (searchShortAddress == PropObjShortAddress.get_O()) ? ((byte)255) : ((byte)0);
            }
        }

        /// <summary>
        /// 0 means no answer (disabled or a different random address), 255 passes an unassigned
        /// short address through, and any other address is packed into bits 1 to 6 with bit 0 set.
        /// Example: short address 5 gives (5 &lt;&lt; 1) | 1 = 11, and address 0 gives 1, so an
        /// assigned address never yields 0. The mask keeps only the low six bits, so 70 is packed
        /// as 6, giving 13.
        /// </summary>
        protected byte QueryShortAddress(uint searchRandomAddress)
        {
            if (Initialisation == NBA.InitialisationState.Disabled)
            {
                return 0;
            }
            if (PropObjRandomAddress.get_O() != searchRandomAddress)
            {
                return 0;
            }

            byte targetShortAddress = PropObjShortAddress.get_O();
            if (targetShortAddress == 255)
            {
                return 255;
            }
            //Adr|Sel
            return unchecked((byte)(((targetShortAddress & 0b_1_1111_1) << 1) | 0b_1));
        }

        protected void NotifyPropertyEvent(DaliDevicePropertyEventArgs.PropertyEventType eventType)
        {
        }

        protected virtual void OnCopiedFrom(LEA source)
        {
        }

        /// <summary>
        /// The deadline is the current counter plus plusSeconds, stored in ExpiryMicros on the same
        /// microsecond scale.
        /// </summary>
        protected void SetExpiry(long plusSeconds)
        {
            ExpiryMicros = HighResolutionCounter.AddSecondsToMicros(HighResolutionCounter.MicrosValue, plusSeconds);
        }

        /// <summary>
        /// Skips the State setter, so IsStandardOnline is not recomputed and the listener is not
        /// told.
        /// </summary>
        internal void SetStateSilently(DaliDeviceState value)
        {
            state = value;
        }

        /// <summary>
        /// Skips the listener notification that IsMissing sends.
        /// </summary>
        internal void SetMissingSilently(bool value)
        {
            isMissing = value;
        }

        /// <summary>
        /// Falls back to an empty string when there is no parent or its ty is null.
        /// </summary>
        internal string? GetParentDisplayName()
        {
            return Parent?.ty != null ? Parent.ty.DisplayName : "";
        }

        /// <summary>
        /// Passes the current State into the property collection's E.
        /// </summary>
        internal void RefreshProperties()
        {
            Properties.E(State);
        }

        /// <summary>
        /// HZ.NW.I when property values are to be read from the device, otherwise HZ.NW.K.
        /// </summary>
        internal HZ.NW GetInitialPropertyState()
        {
            return InitPropsByReadingFromDevice ? HZ.NW.I : HZ.NW.K;
        }

        /// <summary>
        /// Virtual so derived devices can add to it; the base moves all three DTR properties to
        /// HZ.NW.I.
        /// </summary>
        internal virtual void InvalidateDtrs()
        {
            PropObjDtr0.set_O(HZ.NW.I);
            PropObjDtr1.set_O(HZ.NW.I);
            PropObjDtr2.set_O(HZ.NW.I);
        }

        private void ResetCommandProperties()
        {
            using (var enumerator = Properties.yk())
            {
                while (enumerator.MoveNext())
                {
                    var prop = enumerator.Current;
                    if (prop.Value.SetterDaliCommandSequenceType != DaliCommandSequenceType.None)
                    {
                        prop.Value.set_O(HZ.NW.E);
                    }
                }
            }
        }
    }
}
