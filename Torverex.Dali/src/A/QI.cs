/*
 * Models one DALI device on a bus line as an abstract base: derived classes supply HandleCommand,
 * Attach, Start, Stop and Process, and this class holds the shared state those members act on.
 * Addresses, data transfer registers, identity data and memory-bank scripts are kept as property
 * objects registered in Properties, and the byte-level accessors read and write them by shifting
 * and masking. Initialisation is a timed state that gates the random-address search helpers
 * (compare, withdraw, program, verify, query); it lapses back to Disabled 15 minutes after it is
 * enabled. Incoming update jobs and property events are merged into the local properties, and
 * memory-bank writes wait in a pending map until the state machine reaches UW.M. Changes are
 * reported through eventSink and through Parent.tz, so several setters depend on those being
 * assigned.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace A
{
    internal abstract class QI : CW, IDisposable
    {
        public enum SubState : byte { Idle, First, Second, Third }

        public enum InitialisationState { Disabled, Enabled, Withdrawn }

        /// <summary>
        /// Memory-bank writes waiting to be sent, keyed by bank index and then by cell offset.
        /// HandlePropertyEvent fills it from a script, and FlushPendingMemoryBankWrites drains it
        /// only when the state machine is in UW.M, so entries can wait across several calls.
        /// </summary>
        private readonly Dictionary<byte, Dictionary<byte, byte>> pendingMemoryBankWrites = new Dictionary<byte, Dictionary<byte, byte>>();

        /// <summary>
        /// Holds the last raw random address reported by a read property event. It starts at
        /// uint.MaxValue, which lies above the 0..16777215 range of the random-address property and
        /// so cannot be mistaken for a value that was read.
        /// </summary>
        public uint LastReadRandomAddress;

        /// <summary>
        /// Absolute microsecond deadline on HighResolutionCounter, set by StartDelay; 0 means no
        /// delay has been started.
        /// </summary>
        public long DelayUntilMicros;

        public int Number;

        /// <summary>
        /// One generator shared by every instance, so all devices draw their random addresses from
        /// a single sequence.
        /// </summary>
        public static readonly Random random = new Random();

        public static int NextId = 1;

        private bool noEvenParityBit;

        /// <summary>
        /// Time on HighResolutionCounter when an Enabled initialisation lapses; only the Enabled
        /// branch of the Initialisation setter moves it forward.
        /// </summary>
        private long initialiseExpiryMicros;

        private InitialisationState initialisationState = InitialisationState.Disabled;

        private ZI stateMachine;

        private EW eventSink;

        private DaliDeviceState deviceState;

        private bool isActive;

        private bool disposed;

        private bool isAnalogOnline;

        private bool isSynchronized;

        private AI parent;

        private bool isModified;

        private bool initPropsByReadingFromDevice;

        private Guid deviceId;

        private readonly DaliDeviceAddress daliDeviceAddress;

        private DaliDeviceType deviceType;

        private DX propObjShortAddress;

        private ZW propObjRandomAddress;

        private ZW propObjSearchAddress;

        private DX propObjDtr0;

        private DX propObjDtr1;

        private DX propObjDtr2;

        private JW propObjGtin;

        private YX propObjFirmwareMajor;

        private YX propObjFirmwareMinor;

        private JW propObjId;

        private DX propObjVersionNo;

        private ZW propObjArgbVisualization;

        private DX propObjValuesInitialized;

        private DX propObjStatus;

        private DW propObjMemoryBanks;

        private DW propObjMemoryBanksInfo;

        private readonly bool isSimulatorDevice;

        private readonly Queue<AA> updateJobQueue;

        private readonly TH properties;

        private readonly DaliProtocolType protocolType;

        private DaliBallastDimmingCurveType currentDimmingCurve;

        private bool isScanConfirmed;

        /// <summary>
        /// Each derived device type decides how a bus command is answered; the base members below
        /// only supply the shared state and helpers.
        /// </summary>
        public abstract bool HandleCommand(AH command, AI line, ref bool answered);

        public abstract void Attach(AI line);

        public abstract void OnActiveChanged(bool active);

        internal abstract void Start();

        internal abstract void Stop();

        internal abstract void Process(long nowMicros, bool force);

        public bool IsSynchronized
        {
            get
            {
                return isSynchronized;
            }
            internal set
            {
                if (this.isSynchronized != value)
                {
                    this.isSynchronized = value;
                    OnSynchronizedChanged(this.isSynchronized);
                }
            }
        }

        public bool InitPropsByReadingFromDevice
        {
            get
            {
                return initPropsByReadingFromDevice;
            }
            set
            {
                initPropsByReadingFromDevice = value;
            }
        }

        public Guid DeviceId
        {
            get
            {
                return deviceId;
            }
            set
            {
                deviceId = value;
            }
        }

        public DaliDeviceAddress DaliDeviceAddress => daliDeviceAddress;

        /// <summary>
        /// On change the new sink is also handed to Properties through set_D, so the property
        /// objects report to the same sink as the device.
        /// </summary>
        public EW EventSink
        {
            get
            {
                return eventSink;
            }
            set
            {
                if (this.eventSink != value)
                {
                    this.eventSink = value;
                    Properties.set_D(this.eventSink);
                }
            }
        }

        public bool IsOnline
        {
            get
            {
                return deviceState == DaliDeviceState.Online;
            }
        }

        public bool IsModified
        {
            get
            {
                return isModified;
            }
            set
            {
                if (this.isModified != value)
                {
                    this.isModified = value;
                    OnModifiedChanged(this.isModified);
                }
            }
        }

        public DaliDeviceState DeviceState
        {
            get
            {
                return deviceState;
            }
            internal set
            {
                // IsAnalogOnline is derived here and once in the constructor. It becomes true only
                // for the Analog protocol while the state is Online.
                if (this.deviceState != value)
                {
                    this.deviceState = value;
                    IsAnalogOnline = ProtocolType == DaliProtocolType.Analog && deviceState == DaliDeviceState.Online;
                    // The ?. operator skips evaluating all arguments when no sink is set, so
                    // OwnShortAddress is not read while PropObjShortAddress is still null, as
                    // happens in the constructor.
                    eventSink?.D(ProtocolType, OwnShortAddress, this.deviceState, noEvenParityBit, RandomAddress, DeviceId, DeviceType);
                }
            }
        }

        public bool IsActive
        {
            get
            {
                return this.isActive;
            }
            set
            {
                if (this.isActive != value)
                {
                    this.isActive = value;
                    OnActiveChanged(this.isActive);
                }
            }
        }

        public DaliDeviceType DeviceType
        {
            get
            {
                return this.deviceType;
            }
            set
            {
                this.deviceType = value;
            }
        }

        public DX PropObjShortAddress
        {
            get
            {
                return this.propObjShortAddress;
            }
            protected set
            {
                this.propObjShortAddress = value;
            }
        }

        public ZW PropObjRandomAddress
        {
            get
            {
                return this.propObjRandomAddress;
            }
            protected set
            {
                this.propObjRandomAddress = value;
            }
        }

        public ZW PropObjSearchAddress
        {
            get
            {
                return this.propObjSearchAddress;
            }
            protected set
            {
                this.propObjSearchAddress = value;
            }
        }

        public DX PropObjDtr0
        {
            get
            {
                return this.propObjDtr0;
            }
            protected set
            {
                this.propObjDtr0 = value;
            }
        }

        public DX PropObjDtr1
        {
            get
            {
                return this.propObjDtr1;
            }
            protected set
            {
                this.propObjDtr1 = value;
            }
        }

        public DX PropObjDtr2
        {
            get
            {
                return this.propObjDtr2;
            }
            protected set
            {
                this.propObjDtr2 = value;
            }
        }

        public JW PropObjGtin
        {
            get
            {
                return this.propObjGtin;
            }
            protected set
            {
                this.propObjGtin = value;
            }
        }

        public YX PropObjFirmwareMajor
        {
            get
            {
                return this.propObjFirmwareMajor;
            }
            protected set
            {
                this.propObjFirmwareMajor = value;
            }
        }

        public YX PropObjFirmwareMinor
        {
            get
            {
                return this.propObjFirmwareMinor;
            }
            protected set
            {
                this.propObjFirmwareMinor = value;
            }
        }

        public JW PropObjId
        {
            get
            {
                return this.propObjId;
            }
            protected set
            {
                this.propObjId = value;
            }
        }

        public DX PropObjVersionNo
        {
            get
            {
                return this.propObjVersionNo;
            }
            protected set
            {
                this.propObjVersionNo = value;
            }
        }

        public ZW PropObjArgbVisualization
        {
            get
            {
                return this.propObjArgbVisualization;
            }
            protected set
            {
                this.propObjArgbVisualization = value;
            }
        }

        public DX PropObjValuesInitialized
        {
            get
            {
                return this.propObjValuesInitialized;
            }
            protected set
            {
                this.propObjValuesInitialized = value;
            }
        }

        public DX PropObjStatus
        {
            get
            {
                return this.propObjStatus;
            }
            protected set
            {
                this.propObjStatus = value;
            }
        }

        public DW PropObjMemoryBanks
        {
            get
            {
                return this.propObjMemoryBanks;
            }
            protected set
            {
                this.propObjMemoryBanks = value;
            }
        }

        public DW PropObjMemoryBanksInfo
        {
            get
            {
                return this.propObjMemoryBanksInfo;
            }
            protected set
            {
                this.propObjMemoryBanksInfo = value;
            }
        }

        public bool IsSimulatorDevice => this.isSimulatorDevice;

        public Queue<AA> UpdateJobQueue => this.updateJobQueue;

        /// <summary>
        /// A device without a state machine counts as idle; otherwise it is idle only in UW.M, the
        /// same state FlushPendingMemoryBankWrites waits for.
        /// </summary>
        public bool IsStateMachineIdle
        {
            get
            {
                if (StateMachine == null)
                {
                    return true;
                }
                return StateMachine.State == UW.M;
            }
        }

        public ZI StateMachine
        {
            get
            {
                return this.stateMachine;
            }
            // Links the state machine back to this device, so the value assigned must not be null.
            internal set
            {
                this.stateMachine = value;
                this.stateMachine.RelatedDevice = this;
            }
        }

        /// <summary>
        /// The getter both reads and updates the state: once the clock reaches
        /// initialiseExpiryMicros any state, including Withdrawn, falls back to Disabled, so every
        /// caller sees the lapse.
        /// </summary>
        public InitialisationState Initialisation
        {
            get
            {
                if (HighResolutionCounter.Microseconds >= initialiseExpiryMicros)
                {
                    initialisationState = InitialisationState.Disabled;
                }
                return initialisationState;
            }
            // Disabled is always accepted; Enabled restarts a 15-minute window from the current
            // time, even when already Enabled.
            internal set
            {
                if (value == InitialisationState.Disabled)
                {
                    initialisationState = value;
                }
                else if (value == InitialisationState.Enabled)
                {
                    initialisationState = value;
                    initialiseExpiryMicros = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 15L);
                }
                else if (value == InitialisationState.Withdrawn && initialisationState == InitialisationState.Enabled)
                {
                    initialisationState = value;
                }
            }
        }

        public TH Properties => this.properties;

        public DaliProtocolType ProtocolType => this.protocolType;

        /// <summary>
        /// Returns 255 while the short-address property does not exist yet; OwnShortAddress below
        /// has no such guard.
        /// </summary>
        public byte ShortAddress
        {
            get
            {
                if (PropObjShortAddress == null)
                {
                    return 255;
                }
                return PropObjShortAddress.get_L();
            }
        }

        public void SetShortAddress(byte value)
        {
            if (PropObjShortAddress != null)
            {
                PropObjShortAddress.set_L(value);
            }
        }

        public DaliBallastDimmingCurveType CurrentDimmingCurve
        {
            get
            {
                return this.currentDimmingCurve;
            }
            set
            {
                this.currentDimmingCurve = value;
            }
        }

        public bool NoEvenParityBit
        {
            get
            {
                return noEvenParityBit;
            }
            set
            {
                if (noEvenParityBit != value)
                {
                    noEvenParityBit = value;
                    eventSink?.M(ProtocolType, OwnShortAddress, DeviceId, DeviceType, noEvenParityBit);
                }
            }
        }

        public bool IsAnalogOnline
        {
            get
            {
                return isAnalogOnline;
            }
            set
            {
                if (this.isAnalogOnline != value)
                {
                    this.isAnalogOnline = value;
                }
            }
        }

        /// <summary>
        /// Writes go through L with LH.QH.S, unlike SetShortAddress, which calls set_L directly.
        /// </summary>
        protected byte OwnShortAddress
        {
            get
            {
                return PropObjShortAddress.get_L();
            }
            set
            {
                PropObjShortAddress.L(value, LH.QH.S);
            }
        }

        protected uint RandomAddress
        {
            get
            {
                return PropObjRandomAddress.get_L();
            }
            set
            {
                PropObjRandomAddress.L(value, LH.QH.S);
            }
        }

        /// <summary>
        /// The random address is a 24-bit value split into H (bits 16 to 23), M (bits 8 to 15) and
        /// L (bits 0 to 7). For 0x12AB34, H is 0x12, M is 0xAB and L is 0x34.
        /// </summary>
        protected byte RandomAddressH
        {
            get
            {
                return (byte)((byte)(PropObjRandomAddress.get_L() >> 16) & 255u);
            }
            // Masking with 65535 keeps bits 0 to 15 and places the new byte at bits 16 to 23;
            // setting H to 0x56 on 0x12AB34 gives 0x56AB34.
            set
            {
                PropObjRandomAddress.L((PropObjRandomAddress.get_L() & 65535) | ((uint)value << 16), LH.QH.S);
            }
        }

        protected byte RandomAddressM
        {
            get
            {
                return (byte)((byte)(PropObjRandomAddress.get_L() >> 8) & 255u);
            }
            // The mask 16711935 (0xFF00FF) clears bits 8 to 15 before the new byte is put there;
            // setting M to 0xCD on 0x12AB34 gives 0x12CD34.
            set
            {
                PropObjRandomAddress.L((PropObjRandomAddress.get_L() & 16711935) | ((uint)value << 8), LH.QH.S);
            }
        }

        protected byte RandomAddressL
        {
            get
            {
                return (byte)(PropObjRandomAddress.get_L() & 255u);
            }
            // The mask 16776960 (0xFFFF00) clears the low byte; setting L to 0x99 on 0x12AB34
            // gives 0x12AB99.
            set
            {
                PropObjRandomAddress.L((PropObjRandomAddress.get_L() & 16776960) | value, LH.QH.S);
            }
        }

        protected uint SearchAddress
        {
            get
            {
                return PropObjSearchAddress.get_L();
            }
            set
            {
                PropObjSearchAddress.L(value, LH.QH.S);
            }
        }

        /// <summary>
        /// The search address uses the same 24-bit layout and masks as the random address above.
        /// </summary>
        protected byte SearchAddressH
        {
            get
            {
                return (byte)((byte)(PropObjSearchAddress.get_L() >> 16) & 255u);
            }
            set
            {
                PropObjSearchAddress.L((PropObjSearchAddress.get_L() & 65535) | ((uint)value << 16), LH.QH.S);
            }
        }

        protected byte SearchAddressM
        {
            get
            {
                return (byte)((byte)(PropObjSearchAddress.get_L() >> 8) & 255u);
            }
            set
            {
                PropObjSearchAddress.L((PropObjSearchAddress.get_L() & 16711935) | ((uint)value << 8), LH.QH.S);
            }
        }

        protected byte SearchAddressL
        {
            get
            {
                return (byte)(PropObjSearchAddress.get_L() & 255u);
            }
            set
            {
                PropObjSearchAddress.L((PropObjSearchAddress.get_L() & 16776960) | value, LH.QH.S);
            }
        }

        internal byte Dtr0
        {
            get
            {
                return PropObjDtr0.get_L();
            }
            set
            {
                PropObjDtr0.L(value, LH.QH.S);
            }
        }

        internal byte Dtr1
        {
            get
            {
                return PropObjDtr1.get_L();
            }
            set
            {
                PropObjDtr1.L(value, LH.QH.S);
            }
        }

        internal byte Dtr2
        {
            get
            {
                return PropObjDtr2.get_L();
            }
            set
            {
                PropObjDtr2.L(value, LH.QH.S);
            }
        }

        /// <summary>
        /// Returns false while no parent line is attached.
        /// </summary>
        internal bool IsParentActive
        {
            get
            {
                if (Parent != null)
                {
                    return Parent.get_D();
                }
                return false;
            }
        }

        internal bool IsScanConfirmed
        {
            get
            {
                return isScanConfirmed;
            }
            set
            {
                this.isScanConfirmed = value;
            }
        }

        internal AI Parent
        {
            get
            {
                return this.parent;
            }
            // Every assignment calls OnParentChanged, including the null assignment made by
            // Dispose.
            set
            {
                this.parent = value;
                OnParentChanged();
            }
        }

        /// <summary>
        /// Order matters here: Properties must exist before the property objects are built because
        /// each registers with it, and isModified is set through the field because the IsModified
        /// setter reads Parent, which is still null.
        /// </summary>
        protected QI(DaliProtocolType protocol, byte initShortAddress, uint initRandomAddress, Guid initDeviceId, DaliDeviceState initDaliDeviceState, bool initNoEvenParityBit, bool initIsSimulatorDevice, DaliDeviceType initDeviceType)
        {
            // Runs before protocolType and the property objects are set, so the IsAnalogOnline
            // value it derives is recomputed below. If initDaliDeviceState equals the default
            // state, the setter sees no change and does nothing.
            DeviceState = initDaliDeviceState;
            noEvenParityBit = initNoEvenParityBit;
            // The id passed in goes into daliDeviceAddress only; DeviceId starts empty until an
            // update job supplies one.
            DeviceId = Guid.Empty;
            daliDeviceAddress = new DaliDeviceAddress(initDeviceId, protocol, initShortAddress, byte.MaxValue);
            // The field is already false, so this assignment does not call OnSynchronizedChanged.
            IsSynchronized = false;
            isActive = false;
            DeviceType = initDeviceType;
            IsScanConfirmed = false;
            DelayUntilMicros = 0L;
            LastReadRandomAddress = uint.MaxValue;
            isModified = true;
            updateJobQueue = new Queue<AA>();
            StateMachine = new ZI(this);
            properties = new TH(this);
            protocolType = protocol;
            // Recomputed now that protocolType is known; the value derived during the DeviceState
            // assignment above used the default protocol.
            IsAnalogOnline = ProtocolType == DaliProtocolType.Analog && deviceState == DaliDeviceState.Online;
            isSimulatorDevice = initIsSimulatorDevice;
            initialisationState = InitialisationState.Disabled;
            PropObjShortAddress = new DX(Properties, DaliDevicePropertyIds.PropIdShortAddress, LH.QH.K, UX.EX.None, UX.EX.None, initShortAddress, 0, byte.MaxValue, LH.XH.D);
            PropObjRandomAddress = new ZW(Properties, DaliDevicePropertyIds.PropIdRandomAddress, LH.QH.K, UX.EX.None, UX.EX.None, initRandomAddress, 0u, 16777215u, LH.XH.D);
            PropObjSearchAddress = new ZW(Properties, DaliDevicePropertyIds.PropIdSearchAddress, LH.QH.K, UX.EX.None, UX.EX.None, (uint)0, 0u, 16777215u, LH.XH.K);
            PropObjDtr0 = new DX(Properties, DaliDevicePropertyIds.PropIdDtr0, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.K);
            PropObjDtr1 = new DX(Properties, DaliDevicePropertyIds.PropIdDtr1, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.K);
            PropObjDtr2 = new DX(Properties, DaliDevicePropertyIds.PropIdDtr2, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.K);
            PropObjVersionNo = new DX(Properties, DaliDevicePropertyIds.PropIdVersionNo, LH.QH.K, UX.EX.None, UX.EX.None, 1, 0, byte.MaxValue, LH.XH.D, 0u, isReadOnlyProperty: true);
            PropObjArgbVisualization = new ZW(Properties, DaliDevicePropertyIds.PropIdArgbVisualization, LH.QH.K, UX.EX.None, UX.EX.None, (uint)4278190080u, 0u, uint.MaxValue, LH.XH.K, 0u, isReadOnlyProperty: true);
            PropObjValuesInitialized = new DX(Properties, DaliDevicePropertyIds.PropIdValuesInitialized, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, 3, LH.XH.K, 0u, isReadOnlyProperty: true);
            PropObjMemoryBanks = new DW(Properties, DaliDevicePropertyIds.PropIdMemoryBanks, LH.QH.K, UX.EX.None, UX.EX.None, "", LH.XH.K, 0u, isReadOnlyProperty: true);
            PropObjMemoryBanksInfo = new DW(Properties, DaliDevicePropertyIds.PropIdMemoryBanksInfo, LH.QH.K, UX.EX.None, UX.EX.None, "", LH.XH.K, 0u, isReadOnlyProperty: true);
            PropObjGtin = new JW(Properties, DaliDevicePropertyIds.PropIdGtin, LH.QH.K, UX.EX.None, UX.EX.None, 0uL, 0uL, ulong.MaxValue, LH.XH.K, 0u, 0, 3, 6, ByteOrder.MostSignificantByte, isReadOnlyProperty: true);
            PropObjFirmwareMajor = new YX(Properties, DaliDevicePropertyIds.PropIdFirmwareMajor, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.K, 0u, 0, 9, isReadOnlyProperty: false);
            PropObjFirmwareMinor = new YX(Properties, DaliDevicePropertyIds.PropIdFirmwareMinor, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.K, 0u, 0, 10, isReadOnlyProperty: false);
            PropObjId = new JW(Properties, DaliDevicePropertyIds.PropIdId, LH.QH.K, UX.EX.None, UX.EX.None, 0uL, 0uL, ulong.MaxValue, LH.XH.K, 0u, 0, 11, 4, ByteOrder.MostSignificantByte, isReadOnlyProperty: false);
            // A nonzero initial random address also has the random-address property's state set to
            // LH.QH.S; with 0 the property keeps the state given to its constructor.
            if (initRandomAddress != 0)
            {
                PropObjRandomAddress.set_L(LH.QH.S);
            }
        }

        /// <summary>
        /// Repeated calls do nothing after the first, because of the disposed flag.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (disposing)
                {
                    Properties.Dispose();
                }
                // Runs whether or not disposing is true and fires OnParentChanged through the
                // Parent setter.
                Parent = null;
            }
        }

        /// <summary>
        /// Reads Parent.tz without a null check, so any change of IsModified needs Parent to be set
        /// unless a derived class overrides this method.
        /// </summary>
        public virtual void OnModifiedChanged(bool modified)
        {
            Parent.tz.S(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.DaliDeviceCommunicationMonitoringStateChanged, Parent.tz.Id, DeviceId, Parent.tz.LineNo, DaliDeviceAddress.ProtocolType, DaliDeviceAddress.ShortAddress, DeviceType, modified));
        }

        public virtual void OnSynchronizedChanged(bool synchronized)
        {
        }

        /// <summary>
        /// Handles two cases: a raw read of the random address is recorded, and a memory-banks
        /// script replaces whatever writes are still pending. Any other event is ignored.
        /// </summary>
        public virtual void HandlePropertyEvent(DaliDevicePropertyEventArgs args)
        {
            if (args.EventType == DaliDevicePropertyEventArgs.PropertyEventType.ReadProperty && args.PropertyId == DaliDevicePropertyIds.PropIdRandomAddress && args.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Raw)
            {
                uint num = (uint)args.Value;
                LastReadRandomAddress = num;
            }
            else
            {
                // Only a string value for the memory-banks property goes on; other property ids
                // and non-string values return here.
                if (args.PropertyId != DaliDevicePropertyIds.PropIdMemoryBanks || !(args.Value is string value))
                {
                    return;
                }
                // Pending writes are cleared before parsing, so a script that fails to decode
                // still leaves nothing pending.
                ClearPendingMemoryBankWrites();
                if (!DaliMemoryBanksScriptEnDeCoder.ScriptToMemoryBanks(value, out Dictionary<byte, Dictionary<byte, byte>> result))
                {
                    return;
                }
                foreach (KeyValuePair<byte, Dictionary<byte, byte>> item in result)
                {
                    if (!pendingMemoryBankWrites.TryGetValue(item.Key, out Dictionary<byte, byte> value2))
                    {
                        value2 = new Dictionary<byte, byte>();
                        pendingMemoryBankWrites[item.Key] = value2;
                    }
                    foreach (KeyValuePair<byte, byte> item2 in item.Value)
                    {
                        value2[item2.Key] = item2.Value;
                    }
                }
                // Writes are sent at once if the state machine is in UW.M; otherwise they stay
                // pending until FlushPendingMemoryBankWrites is called again.
                FlushPendingMemoryBankWrites();
            }
        }

        /// <summary>
        /// Finds the local property with the same id and passes the incoming one to its H method.
        /// An unknown id raises KeyNotFoundException, which is swallowed, so IsModified stays
        /// unchanged.
        /// </summary>
        public void ApplyProperty(LH prop)
        {
            try
            {
                Properties.Properties[prop.Id].H(prop);
                IsModified = true;
            }
            catch (KeyNotFoundException)
            {
            }
        }

        public virtual bool IsMemberOfGroup(byte group)
        {
            return false;
        }

        public virtual void SetGroupMembership(byte grp, bool isMember)
        {
        }

        /// <summary>
        /// Only values 0 to 99 count as short addresses; for example 5 matches a device whose short
        /// address is 5, while 255 always returns false here.
        /// </summary>
        public bool IsShortAddress(byte address)
        {
            if (address <= 99)
            {
                return address == PropObjShortAddress.get_L();
            }
            return false;
        }

        /// <summary>
        /// True only when both the given address and the device's own short address are 255.
        /// </summary>
        public bool IsUnassignedAddress(byte address)
        {
            if (address == byte.MaxValue)
            {
                return address == PropObjShortAddress.get_L();
            }
            return false;
        }

        /// <summary>
        /// Any stored value above 99, such as 255, counts as having no short address.
        /// </summary>
        public bool HasNoShortAddress()
        {
            return PropObjShortAddress.get_L() > 99;
        }

        internal string GetLineDisplayName()
        {
            if (Parent?.tz != null)
            {
                return Parent.tz.DisplayName;
            }
            return "";
        }

        /// <summary>
        /// Copies the job's device id and then merges every property the job has with a matching
        /// id. A null job changes nothing, but a job with null properties still sets DeviceId.
        /// </summary>
        public void ApplyUpdateJob(NA updateJob)
        {
            if (updateJob == null)
            {
                return;
            }
            DeviceId = updateJob.DeviceId;
            // This local shadows the properties field; below, properties means the job's set and
            // Properties means this device's.
            TH properties = updateJob.Properties;
            if (updateJob.Properties == null || Properties == null)
            {
                return;
            }
            // Set only once both property sets exist, which can fire OnSynchronizedChanged.
            IsSynchronized = true;
            foreach (LH item in Properties.D())
            {
                LH value;
                if (properties.Properties.TryGetValue(item.Id, out value))
                {
                    // A non-empty device id on the job makes every update count as coming from the
                    // device.
                    ApplyPropertyUpdate(item, value, updateJob.DeviceId != Guid.Empty);
                }
            }
            OnUpdateJobApplied(updateJob);
        }

        /// <summary>
        /// Copies one update into a local property after checks, and reports whether it did. Both
        /// must be non-null and carry the same id.
        /// </summary>
        public bool ApplyPropertyUpdate(LH prop, LH update, bool isFromDevice)
        {
            if (prop == null || update == null)
            {
                return false;
            }
            if (prop.Id != update.Id)
            {
                return false;
            }
            // Parsed as (not from device and state S) or state J, so an update in state J is
            // always refused and one in state S is refused only when it does not come from the
            // device.
            if (!isFromDevice && update.get_L() == LH.QH.S || update.get_L() == LH.QH.J)
            {
                return false;
            }
            // The update object itself is changed here, so the caller's copy ends in state S.
            update.set_L(LH.QH.S);
            prop.I(update.get_P());
            // Updates from the device set the local property's state to D, which the last check
            // below may change again.
            if (isFromDevice)
            {
                prop.set_L(LH.QH.D);
            }
            // Group membership gets state S and its value is also passed to L with LH.HH.M,
            // whatever the origin of the update.
            if (prop.Id == DaliDevicePropertyIds.PropIdMemberOfGroups)
            {
                prop.set_L(LH.QH.S);
                prop.L(LH.HH.M, update.get_P());
            }
            // A property with a valid getter sequence but no valid setter sequence is moved from D
            // to M.
            if (prop.SetterDaliCommandSequenceType == Torverex.Devices.Contracts.Internal.Dali.Engine.DaliCommandSequenceType.InvalidSequence && prop.GetterDaliCommandSequenceType != Torverex.Devices.Contracts.Internal.Dali.Engine.DaliCommandSequenceType.InvalidSequence && prop.get_L() == LH.QH.D)
            {
                prop.set_L(LH.QH.M);
            }
            return true;
        }

        /// <summary>
        /// Returns false and leaves handled unchanged when there is no frame; otherwise the frame
        /// is marked ReflectedNegative and handled is cleared.
        /// </summary>
        public static bool MarkReflectedNegative(DaliCommandFrame frame, ref bool handled)
        {
            if (frame != null)
            {
                frame.ReflectionState = BusReflectionState.ReflectedNegative;
                handled = false;
                return true;
            }
            return false;
        }

        public virtual void OnPropertyWritten(LH obj)
        {
        }

        public virtual void OnPropertyRead(LH prop)
        {
        }

        public bool MatchesShortAddress(DaliProtocolType protocol, byte value)
        {
            if (ProtocolType != protocol)
            {
                return false;
            }
            return value == ShortAddress;
        }

        /// <summary>
        /// The protocol must match first. Single compares with ShortAddress, Group asks the virtual
        /// IsMemberOfGroup (false in this base), Broadcast matches any device of that protocol, and
        /// other address types never match.
        /// </summary>
        public bool MatchesAddress(DaliProtocolType protocol, DaliAddressType addressType, byte value)
        {
            if (ProtocolType != protocol)
            {
                return false;
            }

            switch (addressType)
            {
                case DaliAddressType.Single:
                    return value == ShortAddress;
                case DaliAddressType.Group:
                    return IsMemberOfGroup(value);
                case DaliAddressType.Broadcast:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds a bank-to-offset-to-value map from the cells the state machine holds and stores
        /// it as a script in PropObjMemoryBanksInfo.
        /// </summary>
        public void StoreMemoryBanksInfo()
        {
            Dictionary<byte, Dictionary<byte, byte>> banks = new Dictionary<byte, Dictionary<byte, byte>>();
            foreach (SI bank in StateMachine)
            {
                Dictionary<byte, byte> cells = new Dictionary<byte, byte>();
                for (int offset = 0; offset < bank.Count; offset++)
                {
                    // Cells with no value are left out, so the script lists only known bytes.
                    byte? cellValue = bank[offset].Value;
                    if (cellValue.HasValue)
                    {
                        cells[(byte)offset] = cellValue.Value;
                    }
                }
                // A bank with no known cells is left out of the script entirely.
                if (cells.Count > 0)
                {
                    banks[(byte)bank.BankIndex] = cells;
                }
            }
            PropObjMemoryBanksInfo.L(DaliMemoryBanksScriptEnDeCoder.MemoryBanksToScript(banks), LH.QH.S, true);
        }

        protected virtual void OnParentChanged()
        {
        }

        protected void SetInitialisationState(InitialisationState state)
        {
            Initialisation = state;
        }

        /// <summary>
        /// A new address is drawn only while Initialisation is Enabled. Random.Next excludes its
        /// upper bound, so the value lies in 0..16777214.
        /// </summary>
        protected void GenerateRandomAddress()
        {
            if (Initialisation == InitialisationState.Enabled)
            {
                RandomAddress = Convert.ToUInt32(random.Next(0, 16777215));
            }
        }

        /// <summary>
        /// True when Enabled and the random address is at or below the search address; for random
        /// 0x123456 and search 0x200000 it returns true. A withdrawn device never answers.
        /// </summary>
        protected bool CompareRandomAddress(uint searchAddress)
        {
            if (Initialisation == InitialisationState.Enabled && PropObjRandomAddress.get_L() <= searchAddress)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An exact match while Enabled moves the device to Withdrawn, which keeps the current
        /// expiry time.
        /// </summary>
        protected void WithdrawIfMatches(uint searchAddress)
        {
            if (Initialisation == InitialisationState.Enabled && PropObjRandomAddress.get_L() == searchAddress)
            {
                Initialisation = InitialisationState.Withdrawn;
            }
        }

        /// <summary>
        /// Works in both Enabled and Withdrawn, but only when the search address equals the random
        /// address exactly.
        /// </summary>
        protected void ProgramShortAddress(uint searchAddress, byte value)
        {
            if (Initialisation == InitialisationState.Enabled || Initialisation == InitialisationState.Withdrawn)
            {
                if (searchAddress != PropObjRandomAddress.get_L())
                {
                    return;
                }
                PropObjShortAddress.set_L(value);
            }
        }

        /// <summary>
        /// Returns 255 when initialisation is not Disabled and the value equals the stored short
        /// address, and 0 in every other case.
        /// </summary>
        protected byte VerifyShortAddress(byte value)
        {
            if (Initialisation == InitialisationState.Disabled)
            {
                return 0;
            }
            if (value != PropObjShortAddress.get_L())
            {
                return 0;
            }
            return 255;
        }

        /// <summary>
        /// Returns 0 when initialisation is Disabled or the random address differs from the search
        /// address, and 255 when no short address is stored.
        /// </summary>
        protected byte QueryShortAddress(uint searchAddress)
        {
            if (Initialisation == InitialisationState.Disabled)
            {
                return 0;
            }
            if (PropObjRandomAddress.get_L() != searchAddress)
            {
                return 0;
            }
            byte b = PropObjShortAddress.get_L();
            if (b == byte.MaxValue)
            {
                return byte.MaxValue;
            }
            // Keeps the low six bits, shifts them left one place and sets bit 0; short address 5
            // gives (5 << 1) | 1 = 11.
            return (byte)(((b & 0x3F) << 1) | 1u);
        }

        protected void OnPropertyEvent(DaliDevicePropertyEventArgs.PropertyEventType eventType)
        {
        }

        protected virtual void OnUpdateJobApplied(NA updateJob)
        {
        }

        /// <summary>
        /// Sets an absolute deadline of the current counter time plus the given seconds.
        /// </summary>
        protected void StartDelay(long seconds)
        {
            DelayUntilMicros = TimeUtils.AddSecondsToMicros(HighResolutionCounter.Microseconds, seconds);
        }

        protected virtual void OnRefresh()
        {
        }

        /// <summary>
        /// Does nothing unless the state machine is in UW.M, so pending writes survive until a
        /// later call finds it there.
        /// </summary>
        internal void FlushPendingMemoryBankWrites()
        {
            if (StateMachine.State == UW.M)
            {
                IsModified = true;
                foreach (KeyValuePair<byte, Dictionary<byte, byte>> item in pendingMemoryBankWrites)
                {
                    foreach (KeyValuePair<byte, byte> item2 in item.Value)
                    {
                        StateMachine.D(item.Key, item2.Key, item2.Value);
                    }
                }
                // Cleared only after every triple has been passed to StateMachine.D, so each write
                // is handed over once.
                ClearPendingMemoryBankWrites();
            }
        }

        /// <summary>
        /// Skips the DeviceState setter, so no event is raised and IsAnalogOnline is not
        /// recomputed.
        /// </summary>
        internal void SetDeviceStateSilently(DaliDeviceState state)
        {
            deviceState = state;
        }

        /// <summary>
        /// Skips the NoEvenParityBit setter, so eventSink is not told.
        /// </summary>
        internal void SetNoEvenParityBitSilently(bool noEvenParityBit)
        {
            this.noEvenParityBit = noEvenParityBit;
        }

        /// <summary>
        /// Passes the current Parent to Properties, so Parent must be assigned before this is
        /// called.
        /// </summary>
        internal void AttachProperties()
        {
            Properties.D(Parent);
        }

        /// <summary>
        /// Gives all three data transfer registers state M, the same state GetInitialReadState
        /// returns when reading from the device is requested.
        /// </summary>
        internal virtual void InvalidateDataTransferRegisters()
        {
            IsModified = true;
            PropObjDtr0.set_L(LH.QH.M);
            PropObjDtr1.set_L(LH.QH.M);
            PropObjDtr2.set_L(LH.QH.M);
        }

        /// <summary>
        /// Returns M when InitPropsByReadingFromDevice is set and S otherwise.
        /// </summary>
        internal LH.QH GetInitialReadState()
        {
            if (!InitPropsByReadingFromDevice)
            {
                return LH.QH.S;
            }
            return LH.QH.M;
        }

        /// <summary>
        /// Empties each inner map before dropping the outer entries.
        /// </summary>
        private void ClearPendingMemoryBankWrites()
        {
            foreach (KeyValuePair<byte, Dictionary<byte, byte>> item in pendingMemoryBankWrites)
            {
                item.Value.Clear();
            }
            pendingMemoryBankWrites.Clear();
        }
    }
}
