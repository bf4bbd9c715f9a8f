/*
 * Models one addressable bus device as a set of typed property objects (short address, 24-bit
 * random and search addresses, three data registers, memory-bank-backed values), all owned by a
 * single DaliBaseProperties collection created in the constructor. The protected BusCmd methods
 * change the device's own state the way INITIALISE, RANDOMISE, COMPARE, WITHDRAW and the
 * short-address commands would, gated by an initialisation state that lapses 14 minutes after it
 * is enabled. Configuration flows in from a DaliConfigDevice and from a memory-bank script; cell
 * values from the script are held in a pending map until the memory banks report Initialized.
 * State, collision and wait-for-update changes are pushed to the property observer or to the
 * parent line engine, and only when a value actually changes. Subclasses supply command
 * interpretation, periodic updates and identify handling.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Types;
using Torverex.Base.Utils;
using Torverex.Cloud.Utils;
using Torverex.Devices.Client.Base;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Types;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.IdentificationService.General;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Abstract base: a concrete device must implement the six abstract members below, while the
    /// virtual On* hooks are optional and empty here.
    /// </summary>
    internal abstract class DaliRealDevice : IDaliRequiredDeviceProperties, IDisposable
    {
        /// <summary>
        /// One shared generator for every instance, used only by BusCmdRandomise.
        /// </summary>
        public static readonly Random Randomizer = new Random();
        public static int GoOfflineCountDownInitial = 1;
        /// <summary>
        /// Starts with all bits set and is overwritten by OnPropertyChanged each time a random
        /// address arrives as an Int64 PropertyReceived event.
        /// </summary>
        public uint LastValidRandomAddress;
        /// <summary>
        /// Microsecond timestamp on the HighResolutionCounter clock, set by
        /// RefreshNextStatusCheckTime; zero after construction.
        /// </summary>
        public long NextStatusCheck;
        public int GoOfflineCountDown;
        private bool _isCollisionDetected;
        /// <summary>
        /// Deadline in microseconds after which reading VarVarInitialiseState turns the state back
        /// to Disabled. It stays zero until the state is first set to Enabled.
        /// </summary>
        private long _initialiseOffTimeoutMicros;
        /// <summary>
        /// Backing field for VarVarInitialiseState. Read it only through that property, because the
        /// expiry check happens in the getter.
        /// </summary>
        private InitialisationState _varInitialiseState;
        private DaliMemoryBanks _memoryBanks;
        private IDaliPropertyObserver _propertyObserver;
        private DaliDeviceState _state;
        private bool _isIdentifying;
        private bool _isDisposed;
        /// <summary>
        /// Recomputed on every real change of State, so a later transition can clear a true value
        /// set earlier.
        /// </summary>
        private bool _reloadDeviceTypeSettings;
        private bool _hasConfig;
        private DaliRealDevices _parent;
        /// <summary>
        /// Starts true and is set through the field in the constructor, so no change event is
        /// raised at construction.
        /// </summary>
        private bool _isWaitForUpdate;
        public abstract bool ExecuteInterpretation(DaliCommandInterpretation interpretation, DaliRealDevices devices, ref bool resetDeviceType);
        public abstract void PeriodicUpdate(DaliRealDevices devices);
        public abstract void OnIsIdentifyChange(bool isIdentify);
        internal abstract void ResetEnabledDeviceType();
        internal abstract void UpdateDeviceValuesAreInitialized();
        internal abstract void PrepareReadStateProperty(long refreshIntervalInSeconds, bool isAutoAddressing);

        /// <summary>
        /// Pending cell values parsed from the memory-bank script, keyed by bank index and then by
        /// cell offset. They stay here until AssignMemoryBankConfigs finds the banks Initialized,
        /// applies them and empties the map.
        /// </summary>
        private readonly Dictionary<byte, Dictionary<byte, byte>> _memoryBankConfigs = new Dictionary<byte, Dictionary<byte, byte>>();

        /// <summary>
        /// Properties must exist before any PropObj is created, because each property is
        /// constructed with Properties as its owner.
        /// </summary>
        protected DaliRealDevice(DaliProtocolType protocolType, byte shortAddress, uint randomAddress,
            Guid lineId, DaliDeviceState state, bool isCollisionDetected, bool isSimulatorDevice, DaliDeviceType deviceType)
        {
            // State is assigned while _propertyObserver is still null, so the setter sends no
            // observer notification.
            State = state;
            _isCollisionDetected = isCollisionDetected;

            // Remains empty until InitializeDevicePropertiesFromDeviceConfig copies the configured
            // id.
            DeviceId = Guid.Empty;

            DaliDeviceAddress = new DaliDeviceAddress(lineId, protocolType, shortAddress, 255);
            // _hasConfig is already false, so the setter returns early and OnHasConfigChanged is
            // not called during construction.
            HasConfig = false;
            _isIdentifying = false;
            DeviceType = deviceType;
            IsScanConfirmed = false;
            NextStatusCheck = 0;

            LastValidRandomAddress = 0xFFFFFFFF;

            // UpdateJobQueue is created here and exposed read-only; callers add and remove jobs.
            _isWaitForUpdate = true;
            UpdateJobQueue = new Queue<DaliDeviceUpdateJob>();
            // Assigned through the internal setter, which also sets the banks' RelatedDevice back
            // to this instance.
            MemoryBanks = new DaliMemoryBanks(this);
            Properties = new DaliBaseProperties(this);
            ProtocolType = protocolType;
            IsSimulatorDevice = isSimulatorDevice;
            _varInitialiseState = InitialisationState.Disabled;

            // Keeps the constructor's shortAddress as its starting value across the full byte
            // range, so 0xFF can be stored and is treated as unaddressed.
            PropObjShortAddress = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdShortAddress,
                DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, shortAddress, 0, 255,
                DaliBaseProperty.UpdatePriority.Initial, 0, false, 0xFF);
            // Random and search addresses are 24-bit (maximum 0xFFFFFF), which matches the
            // byte-wise H/M/L accessors further down.
            PropObjRandomAddress = new DaliUIntProperty(Properties, DaliDevicePropertyIds.PropIdRandomAddress,
                DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, randomAddress, 0, 0xFFFFFF,
                DaliBaseProperty.UpdatePriority.Initial, 0, false, 0xFF);
            // Search address starts at zero with no update priority; it changes only through the
            // VarSearchAddress accessors.
            PropObjSearchAddress = new DaliUIntProperty(Properties, DaliDevicePropertyIds.PropIdSearchAddress,
                DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 0xFFFFFF,
                DaliBaseProperty.UpdatePriority.None, 0, false, 0xFF);
            // The three data registers start at zero and take any byte value;
            // MarkPropertiesForReload is what queues them to be read again.
            PropObjDtr0 = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdDtr0,
                DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 0xFF, DaliBaseProperty.UpdatePriority.None, 0, false, 0xFF);
            PropObjDtr1 = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdDtr1,
                DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 0xFF, DaliBaseProperty.UpdatePriority.None, 0, false, 0xFF);
            PropObjDtr2 = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdDtr2,
                DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 0xFF,
                DaliBaseProperty.UpdatePriority.None, 0, false, 0xFF);
            PropObjVersionNo = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdVersionNo,
                DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 1, 0, 0xFF,
                DaliBaseProperty.UpdatePriority.Initial, 0, true, 0xFF);
            PropObjArgbVisualization = new DaliUIntProperty(Properties, DaliDevicePropertyIds.PropIdArgbVisualization,
                DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0xFF000000, 0, 0xFFFFFFFF, DaliBaseProperty.UpdatePriority.None, 0, true, 0xFF);
            // Upper bound 3 matches the four values of ValuesInitializationState, Initializing (0)
            // to CompleteInitializationIsDone (3).
            PropObjValuesInitialized = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdValuesInitialized,
                DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, 3, DaliBaseProperty.UpdatePriority.None, 0, true, 0xFF);
            // Empty script at first; a string value arriving for this id is parsed in
            // OnPropertyChanged.
            PropObjMemoryBanks = new DaliStringProperty(Properties, DaliDevicePropertyIds.PropIdMemoryBanks,
                DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, "", DaliBaseProperty.UpdatePriority.None, 0, true, 0xFF);
            PropObjMemoryBanksInfo = new DaliStringProperty(Properties, DaliDevicePropertyIds.PropIdMemoryBanksInfo,
                DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, "", DaliBaseProperty.UpdatePriority.None, 0, true, 0xFF);

            // The bank properties map their values onto memory-bank cells; the multi-byte ones
            // (GTIN and Id) are assembled with the most significant byte first, while firmware
            // major and minor each use a single cell.
            PropObjGtin = new DaliULongBankProperty(Properties, DaliDevicePropertyIds.PropIdGtin,
                DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0,
                0x00UL, 0xFFFFFFFFFFFFFFFFUL, DaliBaseProperty.UpdatePriority.None, 0,
                0, 3, 6, ByteOrder.MostSignificantByte, true);
            PropObjFirmwareMajor =
                new DaliByteBankProperty(Properties, DaliDevicePropertyIds.PropIdFirmwareMajor,
                    DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                    DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0x00, 0xFF, DaliBaseProperty.UpdatePriority.None, 0,
                    0, 9, false);
            PropObjFirmwareMinor =
                new DaliByteBankProperty(Properties, DaliDevicePropertyIds.PropIdFirmwareMinor,
                    DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                    DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0x00, 0xFF, DaliBaseProperty.UpdatePriority.None, 0,
                    0, 10, false);
            PropObjId = new DaliULongBankProperty(Properties, DaliDevicePropertyIds.PropIdId,
                DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0,
                0x00UL, 0xFFFFFFFFFFFFFFFFUL, DaliBaseProperty.UpdatePriority.None, 0,
                0, 11, 4, ByteOrder.MostSignificantByte, false);

            // A non-zero random address passed in is taken as already confirmed, while zero keeps
            // the Initial state. The State setter later uses the value 0 to decide
            // ReloadDeviceTypeSettings.
            if (randomAddress != 0)
            {
                PropObjRandomAddress.State = DaliBaseProperty.ValueState.Confirmed;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// There is no finalizer, so this public call is the only path that disposes Properties.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops.
            if (!_isDisposed)
            {
                _isDisposed = true;

                if (disposing)
                {
                    Properties.Dispose();
                }

                // Runs even when disposing is false, and goes through the Parent setter, so
                // OnParentChanged fires once more with a null parent.
                Parent = null;
            }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Has the device a device configuration?
        /// </summary>
        public bool HasConfig
        {
            get { return _hasConfig; }
            // Only a real change calls OnHasConfigChanged, which is empty in this class.
            // InitializeDevicePropertiesFromDeviceConfig is the code here that sets it to true.
            internal set
            {
                if (_hasConfig == value)
                {
                    return;
                }

                _hasConfig = value;
                OnHasConfigChanged(_hasConfig);
            }
        }


        /// <summary>
        /// After reinitialisation by catalog we have to read all properties from device and not
        /// only set/update the value(s) with InitialUpdate.
        /// </summary>
        public bool InitPropsByReadingFromDevice { get; set; }

        public Guid DeviceId { get; set; }

        public DaliDeviceAddress DaliDeviceAddress { get; }

        /// <summary>
        /// Gets or sets the property observer for objects which is required to manage the sensor bus observation user interface.
        /// </summary>
        /// <value>The watcher.</value>
        public IDaliPropertyObserver PropertyObserver
        {
            get { return _propertyObserver; }
            // Assigning the same observer again is ignored; a new observer is also handed to
            // Properties, so device-level and property-level events reach the same receiver.
            set
            {
                if (_propertyObserver == value)
                {
                    return;
                }

                _propertyObserver = value;
                Properties.PropertyObserver = _propertyObserver;
            }
        }

        /// <summary>
        /// Reads the field directly, so it also reflects values written by SetDeviceState, which
        /// raises no notifications.
        /// </summary>
        public bool IsOnline => _state == DaliDeviceState.Online;
        
        public bool IsWaitForUpdate
        {
            get => _isWaitForUpdate;
            // Raises OnIsWaitForUpdateChanged only on a real change. UpdateProperty,
            // AssignMemoryBankConfigs and MarkPropertiesForReload set it to true.
            set
            {
                if (_isWaitForUpdate == value)
                {
                    return;
                }
                _isWaitForUpdate = value;
                OnIsWaitForUpdateChanged(_isWaitForUpdate);
            }
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>The state.</value>
        public DaliDeviceState State
        {
            get { return _state; }
            // On a change, the reload flag is recomputed before the observer is told. It becomes
            // true only when the protocol is not None, the new state is Online and the random
            // address value is 0. Example: such a device going Online sets it to true, and a later
            // move to any other state sets it back to false.
            internal set
            {
                if (_state == value)
                {
                    return;
                }

                _state = value;

                ReloadDeviceTypeSettings = ProtocolType != DaliProtocolType.None && _state == DaliDeviceState.Online && PropObjRandomAddress.Value == 0;

                _propertyObserver?.OnDeviceStateChanged(ProtocolType, VarShortAddress, _state, _isCollisionDetected, HasConfig, DeviceId, DeviceType);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is identifying.
        /// </summary>
        /// <value><c>true</c> if this instance is identifying; otherwise, <c>false</c>.</value>
        public bool IsIdentifying
        {
            get { return _isIdentifying; }
            // Calls the abstract OnIsIdentifyChange only when the value actually flips.
            set
            {
                if (_isIdentifying != value)
                {
                    _isIdentifying = value;
                    OnIsIdentifyChange(_isIdentifying);
                }
            }
        }


        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public DaliDeviceType DeviceType { get; set; }


        public DaliByteProperty PropObjShortAddress { get; protected set; }
        public DaliUIntProperty PropObjRandomAddress { get; protected set; }
        public DaliUIntProperty PropObjSearchAddress { get; protected set; }
        public DaliByteProperty PropObjDtr0 { get; protected set; }
        public DaliByteProperty PropObjDtr1 { get; protected set; }
        public DaliByteProperty PropObjDtr2 { get; protected set; }

        public DaliULongBankProperty PropObjGtin { get; protected set; }
        public DaliByteBankProperty PropObjFirmwareMajor { get; protected set; }
        public DaliByteBankProperty PropObjFirmwareMinor { get; protected set; }
        public DaliULongBankProperty PropObjId { get; protected set; }

        public DaliByteProperty PropObjVersionNo { get; protected set; }
        public DaliUIntProperty PropObjArgbVisualization { get; protected set; }
        public DaliByteProperty PropObjValuesInitialized { get; protected set; }
        public DaliByteProperty PropObjStatus { get; protected set; }

        public DaliStringProperty PropObjMemoryBanks { get; protected set; }
        public DaliStringProperty PropObjMemoryBanksInfo { get; protected set; }

        public bool IsSimulatorDevice { get; }



        public Queue<DaliDeviceUpdateJob> UpdateJobQueue { get; }

        /// <summary>
        /// Gets a value indicating whether [are memory banks initialized].
        /// </summary>
        /// <value><c>true</c> if [are memory banks initialized]; otherwise, <c>false</c>.</value>
        public bool AreMemoryBanksInitializedRead
        {
            // Missing memory banks count as initialized, so callers do not wait on a device that
            // has none.
            get
            {
                if (MemoryBanks is null)
                {
                    return true;
                }

                return MemoryBanks.State == MemoryBankOperateState.Initialized;
            }
        }

        public DaliMemoryBanks MemoryBanks
        {
            get => _memoryBanks;
            // value must not be null: the back-reference assignment on the next line dereferences
            // it.
            internal set
            {
                _memoryBanks = value;
                _memoryBanks.RelatedDevice = this;
            }
        }


        /// <summary>
        /// Gets or sets the state of the variable initialise.
        /// </summary>
        /// <value>The state of the variable initialise.</value>
        public InitialisationState VarVarInitialiseState
        {
            // Expiry is checked lazily: any read at or after the deadline writes Disabled and
            // returns it. Example: enabled at time t, a read at t plus 14 minutes returns
            // Disabled. A Withdrawn state expires on the same deadline, because only Enabled sets
            // it.
            get
            {
                if (HighResolutionCounter.Microseconds >= _initialiseOffTimeoutMicros)
                {
                    _varInitialiseState = InitialisationState.Disabled;
                }

                return _varInitialiseState;
            }
            // Disabled and Enabled are always accepted, and each Enabled restarts the 14-minute
            // window. Withdrawn is accepted only when the raw field is Enabled; other requests are
            // ignored.
            internal set
            {
                if (value == InitialisationState.Disabled)
                {
                    _varInitialiseState = value;
                }
                else if (value == InitialisationState.Enabled)
                {
                    _varInitialiseState = value;
                    _initialiseOffTimeoutMicros = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 14);
                }
                else
                {
                    if (value == InitialisationState.Withdrawn && _varInitialiseState == InitialisationState.Enabled)
                    {
                        _varInitialiseState = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <value>The properties.</value>
        public DaliBaseProperties Properties { get; }

        /// <summary>
        /// Gets the type of the protocol.
        /// </summary>
        /// <value>The type of the protocol.</value>
        public DaliProtocolType ProtocolType { get; }

        public byte ShortAddress
        {
            // Reports 0xFF while the short-address property is missing, and a write is then
            // silently dropped. Unlike VarShortAddress, this setter uses Value and so does not
            // force the Confirmed state.
            get => PropObjShortAddress?.Value ?? 0xFF;
            set
            {
                if (PropObjShortAddress == null)
                {
                    return;
                }

                PropObjShortAddress.Value = value;
            }
        }

        /// <summary>
        /// Current device specific dimming curve type.
        /// </summary>
        public DaliBallastDimmingCurveType CurrentDimmingCurve { get; set; }

        /// <summary>
        /// Indicates a detected collision while addressing all devices.
        /// </summary>
        public bool IsCollisionDetected
        {
            get => _isCollisionDetected;
            // Notifies the observer only on a real change; SetIsCollisionDetected changes the
            // field without any notification.
            set
            {
                if (_isCollisionDetected == value)
                {
                    return;
                }

                _isCollisionDetected = value;

                _propertyObserver?.OnDeviceCollisionDetectedChanged(ProtocolType, VarShortAddress, DeviceId, DeviceType, _isCollisionDetected);
            }
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Plain flag that callers may set; the State setter also overwrites it on every state
        /// change.
        /// </summary>
        public bool ReloadDeviceTypeSettings
        {
            get { return _reloadDeviceTypeSettings; }
            set { _reloadDeviceTypeSettings = value; }
        }



        /// <summary>
        /// The Var accessors need the property objects to exist, and every write through them marks
        /// the property Confirmed.
        /// </summary>
        protected byte VarShortAddress
        {
            get => PropObjShortAddress.Value;
            set => PropObjShortAddress.SetValue(value, DaliBaseProperty.ValueState.Confirmed);
        }

        protected uint VarRandomAddress
        {
            get => PropObjRandomAddress.Value;
            set => PropObjRandomAddress.SetValue(value, DaliBaseProperty.ValueState.Confirmed);
        }

        protected byte VarRandomAddressH
        {
            get => (byte)((PropObjRandomAddress.Value >> 16) & 0xFF);
            // Replaces bits 16 to 23 only. Example: value 0x123456 with H set to 0xAB gives
            // (0x123456 & 0x00FFFF) | 0xAB0000 = 0xAB3456.
            set => PropObjRandomAddress.SetValue((uint)((PropObjRandomAddress.Value & 0x00FFFF) | (value << 16)), DaliBaseProperty.ValueState.Confirmed);
        }

        protected byte VarRandomAddressM
        {
            get => (byte)((PropObjRandomAddress.Value >> 8) & 0xFF);
            // Mask 0xFF00FF keeps the high and low bytes. Example: 0x123456 with M set to 0xCD
            // gives 0x12CD56.
            set => PropObjRandomAddress.SetValue((uint)((PropObjRandomAddress.Value & 0xFF00FF) | (value << 8)), DaliBaseProperty.ValueState.Confirmed);
        }

        protected byte VarRandomAddressL
        {
            get => (byte)(PropObjRandomAddress.Value & 0xFF);
            // Mask 0xFFFF00 keeps the upper two bytes, so 0x123456 with L set to 0xEF gives
            // 0x1234EF. All three masks also drop any bits above bit 23.
            set => PropObjRandomAddress.SetValue((PropObjRandomAddress.Value & 0xFFFF00) | value, DaliBaseProperty.ValueState.Confirmed);
        }


        protected uint VarSearchAddress
        {
            get => PropObjSearchAddress.Value;
            set => PropObjSearchAddress.SetValue(value, DaliBaseProperty.ValueState.Confirmed);
        }

        /// <summary>
        /// The search-address byte accessors use the same masks and shifts as the random-address
        /// ones above.
        /// </summary>
        protected byte VarSearchAddressH
        {
            get => (byte)((PropObjSearchAddress.Value >> 16) & 0xFF);
            set => PropObjSearchAddress.SetValue((uint)((PropObjSearchAddress.Value & 0x00FFFF) | (value << 16)), DaliBaseProperty.ValueState.Confirmed);
        }

        protected byte VarSearchAddressM
        {
            get => (byte)((PropObjSearchAddress.Value >> 8) & 0xFF);
            set => PropObjSearchAddress.SetValue((uint)((PropObjSearchAddress.Value & 0xFF00FF) | (value << 8)), DaliBaseProperty.ValueState.Confirmed);
        }

        protected byte VarSearchAddressL
        {
            get => (byte)(PropObjSearchAddress.Value & 0xFF);
            set => PropObjSearchAddress.SetValue((PropObjSearchAddress.Value & 0xFFFF00) | value, DaliBaseProperty.ValueState.Confirmed);
        }

        internal byte VarDtr0 { get => PropObjDtr0.Value; set => PropObjDtr0.SetValue(value, DaliBaseProperty.ValueState.Confirmed); }

        internal byte VarDtr1 { get => PropObjDtr1.Value; set => PropObjDtr1.SetValue(value, DaliBaseProperty.ValueState.Confirmed); }

        internal byte VarDtr2 { get => PropObjDtr2.Value; set => PropObjDtr2.SetValue(value, DaliBaseProperty.ValueState.Confirmed); }

        /// <summary>
        /// False when there are no memory banks, so callers need no null check.
        /// </summary>
        internal bool AreThereMemoryBanksWriteTasks => MemoryBanks != null && MemoryBanks.AreThereMemoryBanksWriteTasks;

        internal bool IsScanConfirmed { get; set; }

        internal DaliRealDevices Parent
        {
            get => _parent;
            // OnParentChanged runs on every assignment, even when the same parent is assigned
            // again or the new value is null.
            set
            {
                _parent = value;
                OnParentChanged();
            }
        }

        #endregion

        #region DaliDevice Members

        /// <summary>
        /// Skips the event while there is no Parent or no LineEngine.
        /// </summary>
        public virtual void OnIsWaitForUpdateChanged(bool isWaitForUpdate)
        {
            // The event carries the line engine's Id and LineNo together with this device's
            // protocol, short address and type, so a receiver can locate the device.
            Parent?.LineEngine?.FireDevicesChangedEvent(new DaliDevicesEventArgs(
                DaliDevicesEventArgs.DevicesEventType.IsWaitForUpdateChanged, Parent.LineEngine.Id, DeviceId,
                Parent.LineEngine.LineNo, DaliDeviceAddress.ProtocolType, DaliDeviceAddress.ShortAddress, DeviceType, isWaitForUpdate));
        }

        public virtual void OnHasConfigChanged(bool newHasConfig)
        {
        }

        public virtual void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
            // Only received random addresses of type Int64 are recorded. The cast to uint keeps
            // the low 32 bits.
            if ((e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.PropertyReceived) &&
                (e.PropertyId == DaliDevicePropertyIds.PropIdRandomAddress) && (e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Int64))
            {
                var newValue = (uint) Convert.ToInt64(e.Value);
                LastValidRandomAddress = newValue;
            }
            else if (e.PropertyId == DaliDevicePropertyIds.PropIdMemoryBanks)
            {
                // Values that are not strings are ignored, and in that case the pending configs
                // are left untouched.
                if (e.Value is string val)
                {
                    // Clearing first keeps cells from an earlier script out of the new one. If
                    // parsing fails, the pending map stays empty.
                    ClearMemoryBankConfigs();
                    if (DaliMemoryBanksScriptEnDeCoder.ScriptToMemoryBanks(val, out Dictionary<byte, Dictionary<byte, byte>> configBanks))
                    {
                        foreach (var bankKeyValue in configBanks)
                        {
                            // Cells are copied into dictionaries this class owns, so no reference
                            // to the parser's output is kept. A duplicate key simply overwrites
                            // the earlier value.
                            if (!_memoryBankConfigs.TryGetValue(bankKeyValue.Key, out Dictionary<byte, byte> bankConfigs))
                            {
                                bankConfigs = new Dictionary<byte, byte>();
                                _memoryBankConfigs[bankKeyValue.Key] = bankConfigs;
                            }

                            foreach (var keyValue in bankKeyValue.Value)
                            {
                                bankConfigs[keyValue.Key] = keyValue.Value;
                            }
                        }

                        // If the banks are not yet Initialized, this call returns early and the
                        // parsed cells stay pending until it is called again.
                        AssignMemoryBankConfigs();
                    }
                }
            }
        }

        public void UpdateProperty(DaliBaseProperty sourceProperty)
        {
            try
            {
                // Looks up this device's property with the same id and copies the source value
                // into it. A missing id throws before IsWaitForUpdate is set, so the update is
                // dropped without any flag change.
                Properties.Properties[sourceProperty.Id].CopyValue(sourceProperty);
                IsWaitForUpdate = true;
            }
            catch (KeyNotFoundException)
            {
                // can occur, but no problem for us
                // somehow, the properties list (maybe) enumerated later than it gets modified.
            }
        }

        /// <summary>
        /// The base device belongs to no group, so group addressing in DoAddressMatch never matches
        /// unless a subclass overrides this.
        /// </summary>
        public virtual bool IsMemberOfGroup(byte group) => false;

        public virtual void SetMemberOfGroup(byte group, bool isMember)
        {
        }

        public bool IsSingleShortAddress(byte address)
        {
            // Only addresses 0 to 99 count as single addresses. Example: with a stored 5, address
            // 5 gives true, while 120 gives false even if it matches the stored value.
            return address <= 99 && address == PropObjShortAddress.Value;
        }

        public bool IsMaskShortAddress(byte address)
        {
            // True only when both the argument and the stored short address are 0xFF.
            return address == 0xFF && address == PropObjShortAddress.Value;
        }

        public bool IsUnaddressed()
        {
            // Any stored value from 100 to 255, not only 0xFF, counts as unaddressed.
            return PropObjShortAddress.Value > 99;
        }

        public void InitializeDevicePropertiesFromDeviceConfig(DaliConfigDevice device)
        {
            if (device == null)
            {
                return;
            }

            // The configured DeviceId is taken even when the property collections are missing and
            // the method returns early.
            DeviceId = device.DeviceId;
            DaliBaseProperties configProperties = device.Properties;

            if (device.Properties == null || Properties == null)
            {
                return;
            }

            // HasConfig turns true only when both property collections are present.
            HasConfig = true;

            foreach (DaliBaseProperty propDali in Properties.GetPropertyList())
            {
                if (configProperties.Properties.TryGetValue(propDali.Id, out var propConfig))
                {
                    // Values count as initial when the config carries a non-empty DeviceId. Device
                    // properties whose id is not in the config are left unchanged.
                    UpdateDevicePropertyFromDeviceConfigProperty(propDali, propConfig, device.DeviceId == Guid.Empty ? false : true);
                }
            }

            // The subclass hook runs only after every matching property has been copied.
            OnInitializedByConfig(device);
        }

        /// <summary>
        /// Returns false and changes nothing if either property is null or the ids differ.
        /// </summary>
        public bool UpdateDevicePropertyFromDeviceConfigProperty(DaliBaseProperty deviceProp, DaliBaseProperty configProp, bool isInitial)
        {
            if (deviceProp == null || configProp == null)
            {
                return false;
            }

            if (deviceProp.Id != configProp.Id)
            {
                return false;
            }

            // IgnoreUpdate is always skipped. Outside an initial load, an already Confirmed config
            // value is skipped too, so each config value is applied only once. Example: a Modified
            // config value is copied, its state becomes Confirmed, and the next non-initial call
            // returns false.
            if ((!isInitial && (configProp.State == DaliBaseProperty.ValueState.Confirmed))
                || configProp.State == DaliBaseProperty.ValueState.IgnoreUpdate)
            {
                return false;
            }

            configProp.State = DaliBaseProperty.ValueState.Confirmed;

            deviceProp.SetCastedValue(configProp.Value);

            if (isInitial)
            {
                // On an initial load, the device property is marked Modified so the value is
                // queued for writing to the device.
                deviceProp.State = DaliBaseProperty.ValueState.Modified;
            }

            // The group numbers are additionally updated here, as they are not polled in a regular way.
            // Otherwise the group numbers shown in the UI are not updated correctly (e.g. on manufacturer changes).
            if (deviceProp.Id == DaliDevicePropertyIds.PropIdMemberOfGroups)
            {
                // Setting Confirmed here also keeps the group property out of the
                // write-before-read rule below.
                deviceProp.State = DaliBaseProperty.ValueState.Confirmed;
                deviceProp.AddInstantUpdateJob(DaliBaseProperty.InstantUpdateType.UpdateByReadingThenWriting, configProp.Value);
            }

            // A property that can only be read but was marked Modified is moved to
            // WaitForConfirmation instead.
            if (deviceProp.SetterDaliCommandSequenceType == DaliCommandSequenceFactory.DaliCommandSequenceType.None &&
                deviceProp.GetterDaliCommandSequenceType != DaliCommandSequenceFactory.DaliCommandSequenceType.None && deviceProp.State == DaliBaseProperty.ValueState.Modified)
            {
                // Write before read, needed otherwise the device.UpdateMemoryBankProperties() overwrite configured values with hard read values!!!
                deviceProp.State = DaliBaseProperty.ValueState.WaitForConfirmation;
            }

            return true;
        }

        /// <summary>
        /// Checks the response frame for collisions. If a collision was detected the response will be ignored!
        /// </summary>
        /// <param name="responseFrame">The response frame.</param>
        /// <param name="continueExecution">if set to <c>true</c> [continue execution].</param>
        /// <returns></returns>
        public static bool CheckResponseFrameForCollision(DaliCommandFrame responseFrame, ref bool continueExecution)
        {
            // Any non-null frame is marked as a collision and stops execution; the frame's content
            // is not inspected. A null frame returns false and leaves continueExecution unchanged.
            if (responseFrame == null)
            {
                return false;
            }

            continueExecution = false;
            responseFrame.ReflectionState = BusReflectionState.Collision;
            return true;
        }

        public virtual void OnPropertyIsWrittenToDevice(DaliBaseProperty property)
        {
        }

        public virtual void OnPropertyIsReadFromDevice(DaliBaseProperty property)
        {

        }

        public bool DoAddressMatch(DaliProtocolType protocolType, byte shortAddress)
        {
            if (ProtocolType != protocolType)
            {
                return false;
            }

            // Compares against ShortAddress, which reports 0xFF when the property is missing.
            return shortAddress == ShortAddress;
        }

        public bool DoAddressMatch(DaliProtocolType protocolType, DaliAddressType addressType, byte shortAddressOrGroup)
        {
            if (ProtocolType != protocolType)
            {
                return false;
            }

            // Single needs an exact short-address match, Group asks IsMemberOfGroup, and Broadcast
            // matches any device of the same protocol. All other address types give false.
            switch (addressType)
            {
                case DaliAddressType.Single when shortAddressOrGroup == ShortAddress:
                    return true;
                case DaliAddressType.Group when IsMemberOfGroup(shortAddressOrGroup):
                    return true;
                case DaliAddressType.Broadcast:
                    return true;
            }

            return false;
        }

        public void UpdateMemoryBanksInfo()
        {
            // Builds a snapshot of the cells that hold a known value. Cells with no value are
            // skipped, and banks with no known cell are left out of the script completely.
            Dictionary<byte, Dictionary<byte, byte>> bankConfigs = new Dictionary<byte, Dictionary<byte, byte>>();

            foreach (var bank in MemoryBanks)
            {
                Dictionary<byte, byte> bankConfig = new Dictionary<byte, byte>();
                for (int i = 0; i < bank.Count; i++)
                {
                    var value = bank[i].Value;
                    if (value.HasValue)
                    {
                        bankConfig[(byte)i] = value.Value;
                    }
                }
                if (bankConfig.Count > 0)
                {
                    bankConfigs[(byte)bank.BankIndex] = bankConfig;
                }
            }

            // The encoded script is stored in MemoryBanksInfo, not MemoryBanks, so it does not
            // pass through the script parsing in OnPropertyChanged.
            PropObjMemoryBanksInfo.SetValue(DaliMemoryBanksScriptEnDeCoder.MemoryBanksToScript(bankConfigs), DaliBaseProperty.ValueState.Confirmed, true);
        }

        #endregion

        #region DaliDevice functions

        protected virtual void OnParentChanged()
        {
        }

        /// <summary>
        /// Performs a INITIALISE
        /// </summary>
        protected void BusCmdInitialise(InitialisationState initialiseState)
        {
            // Passes the request straight to VarVarInitialiseState, so the same rules apply:
            // Withdrawn sticks only from Enabled, and Enabled restarts the 14-minute window.
            VarVarInitialiseState = initialiseState;
        }

        /// <summary>
        /// Performs a RANDOMISE
        /// </summary>
        protected void BusCmdRandomise()
        {
            // Ignored unless the device is Enabled. Random.Next excludes its upper bound, so the
            // new address lies between 0 and 0xFFFFFE, and it is stored as Confirmed.
            if (VarVarInitialiseState == InitialisationState.Enabled)
            {
                VarRandomAddress = Convert.ToUInt32(Randomizer.Next(0, 0xFFFFFF));
            }
        }

        /// <summary>
        /// Performs a COMPARE
        /// </summary>
        protected bool BusCmdCompare(uint searchAddress)
        {
            // True when the random address is at or below the search address. Example: random
            // 0x400000 gives true for search 0x7FFFFF and false for 0x3FFFFF. A Withdrawn device
            // always gives false.
            if (VarVarInitialiseState == InitialisationState.Enabled && PropObjRandomAddress.Value <= searchAddress)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Performs a WITHDRAW
        /// </summary>
        protected void BusCmdWithdraw(uint searchAddress)
        {
            // Only an exact match while Enabled moves the device to Withdrawn; after that it no
            // longer answers COMPARE.
            if (VarVarInitialiseState == InitialisationState.Enabled && PropObjRandomAddress.Value == searchAddress)
            {
                VarVarInitialiseState = InitialisationState.Withdrawn;
            }
        }

        /// <summary>
        /// Performs a PROGRAM SHORT ADDRESS
        /// </summary>
        protected void BusCmdProgramShortAddress(uint searchAddress, byte shortAddress)
        {
            // Works while Enabled or Withdrawn. The getter runs on each read, so either check can
            // trigger the expiry.
            if (VarVarInitialiseState == InitialisationState.Enabled || VarVarInitialiseState == InitialisationState.Withdrawn)
            {
                if (searchAddress == PropObjRandomAddress.Value)
                {
                    // Writes through Value, so the Confirmed state that VarShortAddress would set
                    // is not forced.
                    PropObjShortAddress.Value = shortAddress;
                }
            }
        }

        /// <summary>
        /// Performs a VERIFY SHORT ADDRESS
        /// </summary>
        protected byte BusCmdVerifyShortAddress(byte shortAddress)
        {
            // Answers 0xFF only when initialisation is not Disabled (Withdrawn counts) and the
            // given address equals the stored one; otherwise 0.
            if (VarVarInitialiseState == InitialisationState.Disabled)
            {
                return 0;
            }

            if (shortAddress != PropObjShortAddress.Value)
            {
                return 0;
            }

            return 0xFF;

        }

        /// <summary>
        /// Performs a QUERY SHORT ADDRESS
        /// </summary>
        protected virtual bool BusCmdQueryShortAddress(uint searchAddress, out byte shortAddress)
        {
            // 0xFF is the answer when there is no match, and it is also returned as-is for an
            // unaddressed device.
            shortAddress = 0xFF;

            if (VarVarInitialiseState == InitialisationState.Disabled)
            {
                return false;
            }

            if (PropObjRandomAddress.Value != searchAddress)
            {
                return false;
            }

            shortAddress = PropObjShortAddress.Value;

            if (shortAddress == 0xFF)
            {
                return true;
            }

            // Keeps the low six bits, shifts them left and sets bit 0. Example: short address 5
            // gives (5 << 1) | 1 = 0x0B, and 70 gives (70 & 0x3F) = 6, so 0x0D.
            shortAddress = (byte)(((shortAddress & 0x3F) << 1) | 0x01);

            return true;
        }

        protected void OnEvaluateStateChanging(DaliDevicePropertyEventArgs.PropertyEventType eventType)
        {
        }

        protected virtual void OnInitializedByConfig(DaliConfigDevice device)
        {
        }

        protected void RefreshNextStatusCheckTime(long refreshIntervalInSeconds)
        {
            // Next check time is now plus the interval in seconds, in the same microsecond units
            // as HighResolutionCounter.
            NextStatusCheck = TimeUtils.AddSecondsToMicros(HighResolutionCounter.Microseconds, refreshIntervalInSeconds);
        }

        protected virtual void OnReset()
        {
        }
        #endregion

        internal void AssignMemoryBankConfigs()
        {
            // Returns without touching the pending cells until the banks are Initialized.
            // MemoryBanks must not be null here.
            if (MemoryBanks.State != MemoryBankOperateState.Initialized)
            {
                return;
            }
            // Set even when there are no pending cells, so every successful call asks for an
            // update.
            IsWaitForUpdate = true;
            foreach (var keyValue in _memoryBankConfigs)
            {
                foreach (var keyValue2 in keyValue.Value)
                {
                    MemoryBanks.AssignConfigCell(keyValue.Key, keyValue2.Key, keyValue2.Value);
                }
            }
            // Pending cells are discarded once assigned, so a second call with no new script
            // assigns nothing.
            ClearMemoryBankConfigs();
        }

        /// <summary>
        /// Sets the state without recomputing ReloadDeviceTypeSettings and without notifying the
        /// observer, unlike the State setter.
        /// </summary>
        internal void SetDeviceState(DaliDeviceState state)
        {
            _state = state;
        }

        /// <summary>
        /// Sets the flag without the observer notification that IsCollisionDetected sends.
        /// </summary>
        internal void SetIsCollisionDetected(bool isCollisionDetected)
        {
            _isCollisionDetected = isCollisionDetected;
        }


        /// <summary>
        /// Gets the name of the line engine display.
        /// </summary>
        /// <returns></returns>
        internal string GetLineEngineDisplayName()
        {
            // Returns an empty string when there is no parent or no line engine.
            return Parent?.LineEngine != null ? Parent.LineEngine.DisplayName : "";
        }

        internal void UpdateMemoryBankProperties()
        {
            // Lets the property collection refresh its bank-backed properties from the current
            // memory-bank contents.
            Properties.UpdateMemoryBankProperties(MemoryBanks);
        }

        internal DaliBaseProperty.ValueState InitStateByReadingFlag()
        {
            // When values must be read back from the device, new values start as
            // WaitForConfirmation instead of Confirmed.
            return InitPropsByReadingFromDevice ? DaliBaseProperty.ValueState.WaitForConfirmation : DaliBaseProperty.ValueState.Confirmed;
        }

        /// <summary>
        /// Values 0 to 3 in declaration order, which is the range allowed for
        /// PropObjValuesInitialized.
        /// </summary>
        public enum ValuesInitializationState : byte
        {
            Initializing,
            InitializationFailed,
            BasicInitializationIsDone,
            CompleteInitializationIsDone,
        }


        /// <summary>
        /// Disabled is the default value and the state that expiry falls back to.
        /// </summary>
        public enum InitialisationState
        {
            Disabled,
            Enabled,
            Withdrawn
        }

        internal virtual void MarkPropertiesForReload()
        {
            // Subclasses that override this can mark more properties; the base version flags the
            // device and queues the three data registers to be confirmed again.
            IsWaitForUpdate = true;

            PropObjDtr0.State = DaliBaseProperty.ValueState.WaitForConfirmation;
            PropObjDtr1.State = DaliBaseProperty.ValueState.WaitForConfirmation;
            PropObjDtr2.State = DaliBaseProperty.ValueState.WaitForConfirmation;
        }

        private void ClearMemoryBankConfigs()
        {
            // Inner dictionaries are cleared before the outer map, so nothing holding a reference
            // to an inner map still sees its old cells.
            foreach (var configBank in _memoryBankConfigs)
            {
                configBank.Value.Clear();
            }
            _memoryBankConfigs.Clear();
        }

        /// <summary>
        /// Marks every property that has a setter command sequence as Modified, so each one is
        /// queued for writing to the device.
        /// </summary>
        private void ForceUpdateAllSetterProperties()
        {
            foreach (var propTuple in Properties)
            {
                if (propTuple.Value.SetterDaliCommandSequenceType != DaliCommandSequenceFactory.DaliCommandSequenceType.None)
                {
                    propTuple.Value.State = DaliBaseProperty.ValueState.Modified;
                }
            }
        }
    }
}
