using Torverex.Base.Utils;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using System;
using System.Collections.Generic;

namespace A {
    /// <summary>
    /// Class representing a common DALI device, e.g. a gear, a controller or light source device.
    /// </summary>
    internal abstract class DWP : HCP, IDisposable {
        /// <summary>
        /// Random number generator for randomizing long adresses
        /// </summary>
        public static readonly Random RandomGenerator = new Random();

        public static int RandomNext = 1;

        /// <summary>
        /// UInt32.MaxValue lies outside the 24-bit address range, so it marks that no random
        /// address has been reported yet.
        /// </summary>
        public uint LastSetRandomAddress = UInt32.MaxValue;

        public long DeviceVisualizationTimeoutAtUtcMicros;

        public int Index;

        private bool _isDeviceInRange;
        private long _threadStateTimeoutUs;
        private ThreadStateTypes _threadState;
        private UWP _memoryProtocol;
        private QCP _deviceVisualization;
        private DaliDeviceState _deviceState;
        private bool _isPreparingForDeactivation;
        private bool _isDisposed;
        private bool _isBoardAvailable;
        private bool _isInitializing;
        private readonly bool _isSimulatorDevice;
        private readonly Queue<KWP> _updateJobQueue;
        private readonly EH _properties;
        private readonly DaliProtocolType _protocolType;
        private bool _scanConfirmed;
        private PCP _parent;

        public abstract bool HandleCommand(BG command, PCP controller, ref bool requiresAnswer);

        public abstract void ConnectToController(PCP controller);

        public abstract void OnIsPreparingForDeactivationChanged(bool isPreparingForDeactivation);

        internal abstract void InitializeDeviceProperties();

        internal abstract void ResetDeviceProperties();

        internal abstract void UpdateDeviceVisualization(long nowUs, bool force);

        /// <summary>
        /// Disposes of the current DaliDevice and releases the resources it uses.
        /// </summary>
        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Disposes of the current DaliDevice and releases the resources it uses.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing) {
            // Disposing runs only once; it disposes the property container only when called with
            // true, and it always detaches the parent.
            if (!_isDisposed) {
                _isDisposed = true;
                if (disposing) {
                    Properties.Dispose();
                }
                Parent = null;
            }
        }

        /// <summary>
        /// Gets the is initializing.
        /// </summary>
        public bool IsInitializing {
            get {
                return _isInitializing;
            }
            internal set {
                if (_isInitializing == value) {
                    return;
                }
                _isInitializing = value;
                OnIsInitializingChanged(_isInitializing);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [initialize properties by reading from device].
        /// </summary>
        public bool InitPropsByReadingFromDevice { get; set; }

        public Guid DeviceId { get; set; }

        public DaliDeviceAddress DaliDeviceAddress { get; }

        /// <summary>
        /// Gets or sets the device visualization.
        /// </summary>
        /// <value>
        /// The device visualization.
        /// </value>
        public QCP DeviceVisualization {
            get { return _deviceVisualization; }
            set {
                if (_deviceVisualization == value) {
                    return;
                }
                _deviceVisualization = value;
                // The new visualization is passed to the property container as well, and that
                // includes null.
                Properties.set_K(_deviceVisualization);
            }
        }
        /// <summary>
        /// Gets a value indicating whether device is online.
        /// </summary>
        /// <value>
        /// <c>true</c> if device is online; otherwise, <c>false</c>.
        /// </value>
        public bool IsDeviceOnline {
            get { return DeviceState == DaliDeviceState.Online; }
        }

        /// <summary>
        /// Gets or sets the state of the device.
        /// </summary>
        /// <value>
        /// The state of the device.
        /// </value>
        public DaliDeviceState DeviceState {
            get {
                return _deviceState;
            }
            internal set {
                if (_deviceState == value) {
                    return;
                }
                _deviceState = value;
                // The board counts as available only for Dali1 devices that are online; every
                // state change recomputes it.
                IsBoardAvailable = ProtocolType == DaliProtocolType.DaliStandard && _deviceState == DaliDeviceState.Online;
                // The visualization is told only about actual changes, because equal values return
                // early above.
                if (DeviceVisualization != null) {
                    DeviceVisualization.K(
                        ProtocolType,
                        IsDeviceOnline,
                        _deviceState,
                        _isDeviceInRange,
                        IsInitializing,
                        DeviceId,
                        DeviceType
                    );
                }
            }
        }

        public bool IsPreparingForDeactivation {
            get {
                return _isPreparingForDeactivation;
            }
            set {
                if (_isPreparingForDeactivation != value) {
                    _isPreparingForDeactivation = value;
                    OnIsPreparingForDeactivationChanged(_isPreparingForDeactivation);
                }
            }
        }

        /// <summary>
        /// Gets or sets the device type.
        /// </summary>
        /// <value>
        /// The device type.
        /// </value>
        public DaliDeviceType DeviceType { get; set; }

        public CG PropObjShortAddress { get; protected set; }

        public ZCP PropObjRandomAddress { get; protected set; }

        public ZCP PropObjSearchAddress { get; protected set; }

        public CG PropObjDtr0 { get; protected set; }

        public CG PropObjDtr1 { get; protected set; }

        public CG PropObjDtr2 { get; protected set; }

        public JCP PropObjGtin { get; protected set; }

        public WG PropObjFirmwareMajor { get; protected set; }

        public WG PropObjFirmwareMinor { get; protected set; }

        public JCP PropObjId { get; protected set; }

        public CG PropObjVersionNo { get; protected set; }

        public ZCP PropObjArgbVisualization { get; protected set; }

        public CG PropObjValuesInitialized { get; protected set; }

        public CG PropObjStatus { get; protected set; }

        public bool IsSimulatorDevice { get { return _isSimulatorDevice; } }

        public Queue<KWP> UpdateJobQueue { get { return _updateJobQueue; } }

        /// <summary>
        /// Gets a value indicating whether the memory banks have been read.
        /// </summary>
        /// <value>
        /// <c>true</c> if there is no memory protocol or its memory banks have been read; otherwise, <c>false</c>.
        /// </value>
        public bool AreMemoryBanksInitializedRead {
            get {
                // A device without a memory protocol has nothing to read, so it counts as read.
                if (MemoryProtocol == null) {
                    return true;
                }
                return MemoryProtocol.AreMemoryBanksInitializedRead;
            }
        }

        public UWP MemoryProtocol {
            get {
                return _memoryProtocol;
            }
            internal set {
                // Setting the memory protocol also links it back to this device; a null value
                // throws here.
                _memoryProtocol = value;
                _memoryProtocol.RelatedDevice = this;
            }
        }

        public ThreadStateTypes ThreadState {
            get {
                // Reading the state also expires it: once the 15-minute deadline set on entering
                // Reading has passed, the device falls back to Idle without any call to the
                // setter.
                if (HighResolutionCounter.Microseconds >= _threadStateTimeoutUs) {
                    _threadState = ThreadStateTypes.Idle;
                }
                return _threadState;
            }
            internal set {
                // Idle is always accepted and leaves the deadline as it was; an expired deadline
                // is harmless because the getter already reports Idle.
                if (value == ThreadStateTypes.Idle) {
                    _threadState = value;
                    return;
                }
                // Each entry into Reading restarts the 15-minute window measured from the current
                // high-resolution counter.
                if (value == ThreadStateTypes.Reading) {
                    _threadState = value;
                    _threadStateTimeoutUs = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 15);
                    return;
                }
                // Writing is only reachable from Reading, and it keeps the Reading deadline, so a
                // withdrawn device also drops back to Idle when that window ends. Any other
                // request is ignored.
                if (value == ThreadStateTypes.Writing && _threadState == ThreadStateTypes.Reading) {
                    _threadState = value;
                }
            }
        }

        /// <summary>
        /// Gets the property container.
        /// </summary>
        /// <value>
        /// The property container.
        /// </value>
        public EH Properties {
            get {
                return _properties;
            }
        }

        /// <summary>
        /// Gets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        public DaliProtocolType ProtocolType {
            get {
                return _protocolType;
            }
        }

        /// <summary>
        /// Gets or sets the short address.
        /// </summary>
        /// <value>
        /// The short address.
        /// </value>
        public byte ShortAddress {
            get {
                // Without the property object the address reads as 255 (no address) and writes are
                // dropped.
                if (PropObjShortAddress == null) {
                    return 255;
                }
                return PropObjShortAddress.get_L();
            }
            set {
                if (PropObjShortAddress == null) {
                    return;
                }
                PropObjShortAddress.set_L(value);
            }
        }

        /// <summary>
        /// Gets or sets the current dimming curve.
        /// </summary>
        /// <value>
        /// The current dimming curve.
        /// </value>
        public DaliBallastDimmingCurveType CurrentDimmingCurve { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in scan range.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is in scan range; otherwise, <c>false</c>.
        /// </value>
        public bool IsDeviceInScanRange {
            get {
                return _isDeviceInRange;
            }
            set {
                if (_isDeviceInRange == value) {
                    return;
                }
                _isDeviceInRange = value;
                if (DeviceVisualization != null) {
                    DeviceVisualization.W(ProtocolType, IsDeviceOnline, DeviceId, DeviceType, _isDeviceInRange);
                }
            }
        }

        protected byte ShortAddressPropertyValue {
            // Unlike ShortAddress, this accessor does not check for null and writes the value with
            // status S.
            get {
                return PropObjShortAddress.get_L();
            }
            set {
                PropObjShortAddress.L(value, DH.YH.S, false);
            }
        }

        /// <summary>
        /// Gets or sets the random address of the device.
        /// </summary>
        protected uint RandomAddressRawPropertyValue {
            get {
                return PropObjRandomAddress.get_L();
            }
            set {
                PropObjRandomAddress.L(value, DH.YH.S, false);
            }
        }

        /// <summary>
        /// Gets or sets the highest significant byte of the random address.
        /// </summary>
        protected byte HighBytePropertyValuePartOfRandomAddress {
            get {
                // The random and search addresses are 24-bit values held in a uint: bits 16-23 are
                // the high byte, 8-15 the middle byte and 0-7 the low byte.
                return (byte)(PropObjRandomAddress.get_L() >> 16 & 255u);
            }
            set {
                // Keeps bits 0-15 (mask 65535 = 0x00FFFF) and puts the new high byte into bits
                // 16-23; for 0x123456 with value 0xAB the result is 0xAB3456.
                PropObjRandomAddress.L((PropObjRandomAddress.get_L() & 65535u) | (uint)value << 16, DH.YH.S, false);
            }
        }

        /// <summary>
        /// Gets or sets the middle byte of the random address.
        /// </summary>
        protected byte MiddleBytePropertyValuePartOfRandomAddress {
            get {
                return (byte)(PropObjRandomAddress.get_L() >> 8 & 255u);
            }
            set {
                // Mask 16711935 is 0xFF00FF, so only bits 8-15 are replaced; for 0x123456 with
                // value 0xAB the result is 0x12AB56.
                PropObjRandomAddress.L((PropObjRandomAddress.get_L() & 16711935u) | (uint)value << 8, DH.YH.S, false);
            }
        }

        /// <summary>
        /// Gets or sets the lowest significant byte of the random address.
        /// </summary>
        protected byte LowBytePropertyValuePartOfRandomAddress {
            get {
                return (byte)(PropObjRandomAddress.get_L() & 255u);
            }
            set {
                // Mask 16776960 is 0xFFFF00, so only bits 0-7 are replaced; for 0x123456 with
                // value 0xAB the result is 0x1234AB. Bits above 23 are cleared by this mask.
                PropObjRandomAddress.L((PropObjRandomAddress.get_L() & 16776960u) | (uint)value, DH.YH.S, false);
            }
        }

        /// <summary>
        /// Gets or sets the search address.
        /// </summary>
        protected uint SearchAddressPropertyValue {
            get {
                return PropObjSearchAddress.get_L();
            }
            set {
                PropObjSearchAddress.L(value, DH.YH.S, false);
            }
        }

        /// <summary>
        /// Gets or sets the highest significant byte of the search address.
        /// </summary>
        protected byte HighBytePropertyValuePartOfSearchAddress {
            get {
                return (byte)(PropObjSearchAddress.get_L() >> 16 & 255u);
            }
            set {
                // Same layout as the random address: bits 0-15 are kept and the high byte goes
                // into bits 16-23.
                PropObjSearchAddress.L((PropObjSearchAddress.get_L() & 65535u) | (uint)value << 16, DH.YH.S, false);
            }
        }

        /// <summary>
        /// Gets or sets the middle byte of the search address.
        /// </summary>
        protected byte MiddleBytePropertyValuePartOfSearchAddress {
            get {
                return (byte)(PropObjSearchAddress.get_L() >> 8 & 255u);
            }
            set {
                // Replaces only bits 8-15 of the 24-bit search address (mask 0xFF00FF).
                PropObjSearchAddress.L((PropObjSearchAddress.get_L() & 16711935u) | (uint)value << 8, DH.YH.S, false);
            }
        }

        /// <summary>
        /// Gets or sets the lowest significant byte of the search address.
        /// </summary>
        protected byte LowBytePropertyValuePartOfSearchAddress {
            get {
                return (byte)(PropObjSearchAddress.get_L() & 255u);
            }
            set {
                // Replaces only bits 0-7 of the 24-bit search address (mask 0xFFFF00).
                PropObjSearchAddress.L((PropObjSearchAddress.get_L() & 16776960u) | (uint)value, DH.YH.S, false);
            }
        }

        /// <summary>
        /// Internal use only. Content of data transfer register 0.
        /// </summary>
        internal byte ContentDtr0PropertyValue {
            get {
                return PropObjDtr0.get_L();
            }
            set {
                PropObjDtr0.L(value, DH.YH.S, false);
            }
        }

        /// <summary>
        /// Internal use only. Content of data transfer register 1.
        /// </summary>
        internal byte ContentDtr1PropertyValue {
            get {
                return PropObjDtr1.get_L();
            }
            set {
                PropObjDtr1.L(value, DH.YH.S, false);
            }
        }

        /// <summary>
        /// Internal use only. Content of data transfer register 2.
        /// </summary>
        internal byte ContentDtr2PropertyValue {
            get {
                return PropObjDtr2.get_L();
            }
            set {
                PropObjDtr2.L(value, DH.YH.S, false);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is scan confirmed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is scan confirmed; otherwise, <c>false</c>.
        /// </value>
        internal bool IsScanConfirmed {
            get {
                return _scanConfirmed;
            }
            set {
                _scanConfirmed = value;
            }
        }

        /// <summary>
        /// Gets or sets the parent device (controller device).
        /// </summary>
        internal PCP Parent {
            get {
                return _parent;
            }
            set {
                _parent = value;
            }
        }

        public bool IsBoardAvailable {
            get {
                return _isBoardAvailable;
            }
            set {
                if (_isBoardAvailable == value) {
                    return;
                }
                _isBoardAvailable = value;
            }
        }

        public virtual void OnIsInitializingChanged(bool isInitializing) {
        }

        /// <summary>
        /// Called when [properties changed].
        /// </summary>
        /// <param name="e">The <see cref="DaliDevicePropertyEventArgs"/> instance containing the event data.</param>
        public virtual void OnDevicePropertiesChanged(DaliDevicePropertyEventArgs e) {
            if (e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.ValueChanged
                && e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdRandomAddress
                && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Integer32TypeValue) {
                // Records the last random address reported through a changed 32-bit integer
                // property event.
                LastSetRandomAddress = (UInt32)e.Value;
            }
        }

        /// <summary>
        /// Updates the stored property with the given property.
        /// </summary>
        /// <param name="e">The property.</param>
        public void UpdateProperty(DH e) {
            try {
                // Properties with an unknown Id are ignored without any error.
                Properties.Properties[e.Id].N(e);
            } catch (KeyNotFoundException) {
            }
        }

        /// <summary>
        /// Determines whether the device is a member of the given group.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public virtual bool IsDeviceMemberOfGroup(byte address) {
            return false;
        }

        /// <summary>
        /// Sets whether the device is a member of the given group.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="isMember"></param>
        public virtual void SetIsDeviceMemberOfGroup(byte address, bool isMember) {
        }


        /// <summary>
        /// Checks if the given address is a valid short address and equals the configured one.
        /// </summary>
        /// <param name="address">The address.</param>
        public bool IsShortAddressConfiguredAsGroup(byte address) {
            // Only 0-99 counts as a configured address here, and the value must also equal the
            // stored short address.
            return address <= 99 && address == ShortAddressPropertyValue;
        }

        /// <summary>
        /// Determines whether the specified address is a broadcast address.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public bool IsShortAddressConfiguredAsBroadcast(byte address) {
            // True only when the argument is 255 and the stored short address is also 255.
            return address == 255 && address == ShortAddressPropertyValue;
        }

        /// <summary>
        /// Determines whether [is short address configured without address].
        /// </summary>
        /// <returns></returns>
        public bool IsShortAddressConfiguredWithoutAddress() {
            // Any stored value above 99, including 255, is treated as having no short address.
            return ShortAddressPropertyValue > 99;
        }

        /// <summary>
        /// Initialize the device with the given container of device properties.
        /// </summary>
        /// <param name="e">The property container.</param>
        public void InitializePropertiesByPropertyObjectContainer(HAP e) {
            if (e == null) {
                return;
            }
            DeviceId = e.DeviceId;
            EH properties = e.Properties;
            // DeviceId is taken from the container even when its property set is missing and
            // nothing else is copied.
            if (e.Properties == null || Properties == null) {
                return;
            }
            // IsInitializing is set here and not cleared in this method, so it stays true after
            // the copy.
            IsInitializing = true;
            foreach (DH value in Properties.K()) {
                // Only properties this device already owns are initialized; entries found only in
                // the container are ignored.
                if (properties.Properties.TryGetValue(value.Id, out DH clonedProperty)) {
                    InitializePropertyByClonedProperty(value, clonedProperty, true);
                }
            }
            OnExtendedInitializePropertiesByPropertyObjectContainer(e);
        }

        /// <summary>
        /// Initialize the specified device property.
        /// </summary>
        public bool InitializePropertyByClonedProperty(DH target, DH source, bool forceChangedEvent) {
            if (target == null || source == null) {
                return false;
            }
            if (target.Id != source.Id) {
                return false;
            }
            // The && binds tighter than ||, so a source in state J is always rejected, while a
            // source in state S is rejected only when no change event is forced.
            if (!forceChangedEvent && source.get_L() == DH.YH.S || source.get_L() == DH.YH.J) {
                return false;
            }
            // The source is marked S before its value is copied, so passing the same clone in
            // again without forcing an event returns false.
            source.set_L(DH.YH.S);
            target.D(source.get_T());
            // A forced event marks the target K after the copy.
            if (forceChangedEvent) {
                target.set_L(DH.YH.K);
            }
            // Group membership overrides the forced K state and is written back as S through its
            // own value setter.
            if (target.Id == Torverex.Dali.DaliDevicePropertyIds.PropIdMemberOfGroups) {
                target.set_L(DH.YH.S);
                target.L(DH.LH.W, source.get_T());
            }
            return true;
        }

        /// <summary>
        /// Marks the given command as handled without a reflection frame.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="requiresUserInteraction">Set to <c>false</c> if the command is given.</param>
        /// <returns><c>true</c> if a command was given; otherwise, <c>false</c>.</returns>
        public static bool SkipDaliCommandSequence(DaliCommandFrame command, ref bool requiresUserInteraction) {
            if (command != null) {
                // Marks the frame as having no bus reflection, so no answer from the bus is
                // expected for it.
                command.ReflectionState = BusReflectionState.Timeout;
                requiresUserInteraction = false;
                return true;
            }
            return false;
        }

        public virtual void ApplyOnAccountLayout(DH e) {
        }

        public virtual void SetSourceDeviceLayoutName(DH e) {
        }

        /// <summary>
        /// Determines whether the specified address belongs to this device.
        /// </summary>
        /// <param name="e">The protocol type.</param>
        /// <param name="as">The short address.</param>
        /// <returns></returns>
        public bool IsDeviceAdressMatch(DaliProtocolType e, byte @as) {
            if (ProtocolType != e) {
                return false;
            }
            return @as == ShortAddress;
        }

        public bool DoesDeviceRespondsToAddress(DaliProtocolType e, DaliAddressType @as, byte by) {
            if (ProtocolType != e) {
                return false;
            }
            switch (@as) {
                case DaliAddressType.Single:
                    if (by == ShortAddress) {
                        return true;
                    }
                    break;
                case DaliAddressType.Group:
                    if (IsDeviceMemberOfGroup(by)) {
                        return true;
                    }
                    break;
                case DaliAddressType.Broadcast:
                    // Broadcast always matches once the protocol type agrees; group matches depend
                    // on the subclass override, which returns false here.
                    return true;
            }
            return false;
        }

        protected void SetThreadState(ThreadStateTypes e) {
            ThreadState = e;
        }

        protected void RandomizeAddress() {
            if (ThreadState == ThreadStateTypes.Reading) {
                // Only a device in Reading state picks a new random address. The upper bound of
                // Random.Next is exclusive, so values run from 0 to 16777214 and never reach
                // 0xFFFFFF.
                RandomAddressRawPropertyValue = Convert.ToUInt32(RandomGenerator.Next(0, 16777215));
            }
        }

        protected bool IsRandomAddressLowerOrEqual(uint searchAddress) {
            // Outside Reading the device never reports a match, so withdrawn (Writing) or idle
            // devices stay silent during the address search.
            if (ThreadState == ThreadStateTypes.Reading && PropObjRandomAddress.get_L() <= searchAddress) {
                return true;
            }
            return false;
        }

        protected void Withdraw(uint searchAddress) {
            // An exact match moves the device from Reading to Writing, which takes it out of
            // further compare steps while still letting it be programmed.
            if (ThreadState == ThreadStateTypes.Reading && PropObjRandomAddress.get_L() == searchAddress) {
                ThreadState = ThreadStateTypes.Writing;
            }
        }

        protected void ProgramShortAddress(uint searchAddress, byte shortAddress) {
            // Programming is accepted in Reading or Writing, but only when the search address
            // equals this device's random address exactly.
            if (ThreadState == ThreadStateTypes.Reading || ThreadState == ThreadStateTypes.Writing) {
                if (searchAddress == PropObjRandomAddress.get_L()) {
                    PropObjShortAddress.set_L(shortAddress);
                }
            }
        }

        /// <summary>
        /// Answers 255 as a yes only while a search session is active and the short address
        /// matches; otherwise it answers 0.
        /// </summary>
        protected byte VerifyShortAddress(byte shortAddress) {
            if (ThreadState == ThreadStateTypes.Idle) {
                return 0;
            }
            if (shortAddress != PropObjShortAddress.get_L()) {
                return 0;
            }
            return 255;
        }

        protected byte QueryShortAddress(uint searchAddress) {
            if (ThreadState == ThreadStateTypes.Idle) {
                return 0;
            }
            if (PropObjRandomAddress.get_L() != searchAddress) {
                return 0;
            }
            byte shortAddress = PropObjShortAddress.get_L();
            if (shortAddress == 255) {
                return 255;
            }
            // The 0-63 short address is shifted left one bit with the low bit set, so short
            // address 5 gives (5 << 1) | 1 = 11; 255 means no short address and is returned
            // unchanged.
            return (byte)((shortAddress & 63) << 1 | 1);
        }

        protected void NotifyPropertyEvent(DaliDevicePropertyEventArgs.PropertyEventType e) {
        }

        protected virtual void OnExtendedInitializePropertiesByPropertyObjectContainer(HAP e) {
        }

        protected void SetDeviceVisualizationTimeout(long seconds) {
            DeviceVisualizationTimeoutAtUtcMicros = TimeUtils.AddSecondsToMicros(HighResolutionCounter.Microseconds, seconds);
        }

        /// <summary>
        /// Sets the state without updating IsBoardAvailable or the visualization.
        /// </summary>
        internal void SetDeviceStateSilently(DaliDeviceState e) {
            _deviceState = e;
        }

        /// <summary>
        /// Sets the flag without notifying the visualization.
        /// </summary>
        internal void SetDeviceInScanRangeSilently(bool e) {
            _isDeviceInRange = e;
        }

        internal string GetParentDisplayName() {
            if (Parent?.tk != null) {
                return Parent.tk.DisplayName;
            }
            // An empty string stands for a missing parent or parent display.
            return "";
        }

        internal void RefreshProperties() {
            Properties.K(DeviceState);
        }

        internal DH.YH GetInitialPropertyStatus() {
            // Properties are marked S unless they are to be read from the device, in which case
            // they start as W.
            if (!InitPropsByReadingFromDevice) {
                return DH.YH.S;
            }
            return DH.YH.W;
        }

        internal virtual void ResetDtrStatus() {
            PropObjDtr0.set_L(DH.YH.W);
            PropObjDtr1.set_L(DH.YH.W);
            PropObjDtr2.set_L(DH.YH.W);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DWP" /> class.
        /// </summary>
        /// <param name="protocolType">Type of the protocol.</param>
        /// <param name="aShortAddress">The short address.</param>
        /// <param name="aRandomAddress">The random address.</param>
        /// <param name="groupId">The group identifier.</param>
        /// <param name="aDeviceState">The device state.</param>
        /// <param name="aIsDeviceInScanRange">Whether the device is in scan range.</param>
        /// <param name="isSimulatorDevice">Whether the device is a simulator device.</param>
        /// <param name="aDeviceTypeInternal">The device type.</param>
        protected DWP(DaliProtocolType protocolType, byte aShortAddress, uint aRandomAddress, Guid groupId, DaliDeviceState aDeviceState, bool aIsDeviceInScanRange, bool isSimulatorDevice, DaliDeviceType aDeviceTypeInternal) {
            // The protocol type is assigned before the state runs through the property setter, so
            // the board-availability check here sees the device's protocol.
            _protocolType = protocolType;
            DeviceState = aDeviceState;
            _isDeviceInRange = aIsDeviceInScanRange;
            DeviceId = Guid.Empty;
            DaliDeviceAddress = new DaliDeviceAddress(groupId, protocolType, aShortAddress);
            IsInitializing = false;
            _isPreparingForDeactivation = false;
            DeviceType = aDeviceTypeInternal;
            IsScanConfirmed = false;
            DeviceVisualizationTimeoutAtUtcMicros = 0L;
            LastSetRandomAddress = UInt32.MaxValue;
            _updateJobQueue = new Queue<KWP>();
            // The memory protocol is created before the property container, so the container is
            // not yet set when UWP receives this device.
            MemoryProtocol = new UWP(this);
            _properties = new EH(this);
            _isSimulatorDevice = isSimulatorDevice;
            _threadState = ThreadStateTypes.Idle;
            // The property objects need the container created just above and must be built after
            // it.
            PropObjShortAddress = new CG(Properties,
                                         Torverex.Dali.DaliDevicePropertyIds.PropIdShortAddress,
                                         DH.YH.P,
                                         TBP.EBP.P,
                                         TBP.EBP.P,
                                         aShortAddress,
                                         0,
                                         255,
                                         DH.TH.K,
                                         0U,
                                         false,
                                         null);
            PropObjRandomAddress = new ZCP(Properties,
                                           Torverex.Dali.DaliDevicePropertyIds.PropIdRandomAddress,
                                           DH.YH.P,
                                           TBP.EBP.P,
                                           TBP.EBP.P,
                                           aRandomAddress,
                                           0U,
                                           16777215U,
                                           DH.TH.K,
                                           0U,
                                           false,
                                           null);
            PropObjSearchAddress = new ZCP(Properties,
                                           Torverex.Dali.DaliDevicePropertyIds.PropIdSearchAddress,
                                           DH.YH.P,
                                           TBP.EBP.P,
                                           TBP.EBP.P,
                                           0U,
                                           0U,
                                           16777215U,
                                           DH.TH.P,
                                           0U,
                                           false,
                                           null);
            PropObjDtr0 = new CG(Properties,
                                 Torverex.Dali.DaliDevicePropertyIds.PropIdDtr0,
                                 DH.YH.P,
                                 TBP.EBP.P,
                                 TBP.EBP.P,
                                 0,
                                 0,
                                 255,
                                 DH.TH.P,
                                 0U,
                                 false,
                                 null);
            PropObjDtr1 = new CG(Properties,
                                 Torverex.Dali.DaliDevicePropertyIds.PropIdDtr1,
                                 DH.YH.P,
                                 TBP.EBP.P,
                                 TBP.EBP.P,
                                 0,
                                 0,
                                 255,
                                 DH.TH.P,
                                 0U,
                                 false,
                                 null);
            PropObjDtr2 = new CG(Properties,
                                 Torverex.Dali.DaliDevicePropertyIds.PropIdDtr2,
                                 DH.YH.P,
                                 TBP.EBP.P,
                                 TBP.EBP.P,
                                 0,
                                 0,
                                 255,
                                 DH.TH.P,
                                 0U,
                                 false,
                                 null);
            PropObjVersionNo = new CG(Properties,
                                      Torverex.Dali.DaliDevicePropertyIds.PropIdVersionNo,
                                      DH.YH.P,
                                      TBP.EBP.P,
                                      TBP.EBP.P,
                                      1,
                                      0,
                                      255,
                                      DH.TH.K,
                                      0U,
                                      true,
                                      null);
            // The default value 4278190080 is 0xFF000000: the top byte is 255 and the other three
            // bytes are zero.
            PropObjArgbVisualization = new ZCP(Properties,
                                               Torverex.Dali.DaliDevicePropertyIds.PropIdArgbVisualization,
                                               DH.YH.P,
                                               TBP.EBP.P,
                                               TBP.EBP.P,
                                               4278190080U,
                                               0U,
                                               uint.MaxValue,
                                               DH.TH.P,
                                               0U,
                                               true,
                                               null);
            PropObjValuesInitialized = new CG(Properties,
                                              Torverex.Dali.DaliDevicePropertyIds.PropIdValuesInitialized,
                                              DH.YH.P,
                                              TBP.EBP.P,
                                              TBP.EBP.P,
                                              0,
                                              0,
                                              3,
                                              DH.TH.P,
                                              0U,
                                              true,
                                              null);
            PropObjGtin = new JCP(Properties,
                                  Torverex.Dali.DaliDevicePropertyIds.PropIdGtin,
                                  DH.YH.P,
                                  TBP.EBP.P,
                                  TBP.EBP.P,
                                  0UL,
                                  0UL,
                                  0UL,
                                  DH.TH.P,
                                  0U,
                                  0,
                                  3,
                                  6,
                                  false);
            PropObjFirmwareMajor = new WG(Properties,
                                          Torverex.Dali.DaliDevicePropertyIds.PropIdFirmwareMajor,
                                          DH.YH.P,
                                          TBP.EBP.P,
                                          TBP.EBP.P,
                                          0,
                                          0,
                                          255,
                                          DH.TH.P,
                                          0U,
                                          0,
                                          9,
                                          false);
            PropObjFirmwareMinor = new WG(Properties,
                                          Torverex.Dali.DaliDevicePropertyIds.PropIdFirmwareMinor,
                                          DH.YH.P,
                                          TBP.EBP.P,
                                          TBP.EBP.P,
                                          0,
                                          0,
                                          255,
                                          DH.TH.P,
                                          0U,
                                          0,
                                          10,
                                          false);
            PropObjId = new JCP(Properties,
                                Torverex.Dali.DaliDevicePropertyIds.PropIdId,
                                DH.YH.P,
                                TBP.EBP.P,
                                TBP.EBP.P,
                                0UL,
                                0UL,
                                ulong.MaxValue,
                                DH.TH.P,
                                0U,
                                0,
                                11,
                                4,
                                false);
            // A random address given at construction is treated as already known (S); 0 leaves it
            // in its initial state.
            if (aRandomAddress != 0) {
                PropObjRandomAddress.set_L(DH.YH.S);
            }
        }

        public enum ThreadStateTypes {
            Idle,
            Reading,
            Writing
        }

        public enum ReadWriteState : byte {
            None,
            Read,
            Write,
            ReadWrite
        }
    }
}
