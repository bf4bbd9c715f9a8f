using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
    /// <summary>
    /// Information about a device and persisent settings
    /// </summary>
    internal sealed class PCP : QCP, IDisposable
    {
        #region Variables

        /// <summary>
        /// Subdevice belongs to this object
        /// </summary>
        public readonly VWP tk;

        /// <summary>
        /// Indicates that <see cref="Dispose"/> is already called
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Last request to a device that was not supported
        /// </summary>
        private long nextRequestTime;

        /// <summary>
        /// When set to true offline devices without a config will be removed from the devices list \n
        /// </summary>
        private bool removeOfflineDevicesWithoutConfig;

        /// <summary>
        /// Current device list
        /// </summary>
        private readonly List<DWP> deviceList;

        /// <summary>
        /// Scanned devices lis that are not yet known \n
        /// With the key hash code of (ProtocolType, Guid.Empty, shortAddress) \n
        /// </summary>
        private readonly Dictionary<int, DaliDeviceAddress> fastScanDevices;

        /// <summary>
        /// DALI Unicast command and its response are packed in the same data frame
        /// </summary>
        private DaliCommandFrame sendResponseFrame;

        /// <summary>
        /// True when we are in a phase that the random address devices is out of sync and we should pass the randomize command for new devices completely
        /// </summary>
        private bool ignoreRandomiseDeviceCommand;

        #endregion Variables

        #region Constructor and destructor

        /// <summary>
        /// Constructor
        /// </summary>
        internal PCP(VWP parent)
            : base()
        {
            this.tk = parent;
            this.RemoveOfflineDevicesWithoutConfig = false;

            this.deviceList = new List<DWP>();
            this.fastScanDevices = new Dictionary<int, DaliDeviceAddress>();
        }

        /// <summary>
        /// Disposes arm device instance and releases all its allocated resources
        /// </summary>
        public void Dispose()
        {
            if (this.isDisposed)
            {
                return;
            }

            // Set before cleanup so that a re-entrant or repeated Dispose returns at once.
            this.isDisposed = true;

            this.FastScanDevicesDictionary.Clear();

            this.S();
        }

        #endregion Constructor and destructor

        #region Properties

        /// <summary>
        /// When set to true offline devices without a config will be removed from the devices list
        /// </summary>
        public bool RemoveOfflineDevicesWithoutConfig
        {
            get
            {
                return this.removeOfflineDevicesWithoutConfig;
            }

            set
            {
                this.removeOfflineDevicesWithoutConfig = value;
            }
        }

        /// <summary>
        /// Enumerable list of Dali devices with inside which all transitive loss devices have been expanded into seperate devices
        /// </summary>
        public List<DWP> DeviceList
        {
            get
            {
                return this.deviceList;
            }
        }

        /// <summary>
        /// Scanned devices lis that are not yet known \n
        /// With the key hash code of (ProtocolType, Guid.Empty, shortAddress) \n
        /// </summary>
        public Dictionary<int, DaliDeviceAddress> FastScanDevicesDictionary
        {
            get
            {
                return this.fastScanDevices;
            }
        }

        /// <summary>
        /// DALI Unicast command and its response are packed in the same data frame
        /// </summary>
        internal DaliCommandFrame SendResponseFrame
        {
            get
            {
                return this.sendResponseFrame;
            }

            set
            {
                this.sendResponseFrame = value;
            }
        }

        /// <summary>
        /// True when we are in a phase that the random address devices is out of sync and we should pass the randomize command for new devices completely
        /// </summary>
        internal bool IgnoreRandomiseDeviceCommand
        {
            get
            {
                return this.ignoreRandomiseDeviceCommand;
            }

            set
            {
                this.ignoreRandomiseDeviceCommand = value;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// An other device is found
        /// </summary>
        /// <param name="protocol"></param>
        /// <param name="shortAddress"></param>
        public void S(DaliProtocolType protocol, byte shortAddress)
        {
            DaliDeviceAddress addr = new DaliDeviceAddress(Guid.Empty, protocol, shortAddress);

            // Deduplicates on the hash of (Guid.Empty, protocol, shortAddress). Two different
            // addresses with the same hash keep only the first.
            if (!this.FastScanDevicesDictionary.ContainsKey(addr.GetHashCode()))
            {
                this.FastScanDevicesDictionary.Add(addr.GetHashCode(), addr);
            }
        }

        /// <summary>
        /// Adds or updates an existing device to the manager
        /// </summary>
        public IWP S(DWP dev)
        {
            if (dev == null)
            {
                return IWP.P;
            }

            // Simulator devices skip the address check and the configuration lookup. They are
            // always appended, even if the address is already present, and stay not
            // scan-confirmed.
            if (dev.IsSimulatorDevice)
            {
                #region Simulator devices

                dev.set_W(this);
                dev.Parent = this;
                dev.IsScanConfirmed = false;
                this.DeviceList.Add(dev);
                this.tk?.V(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.ScanFoundNew, this.tk.Id, dev.DeviceId, this.tk.LineNo,
                    dev.ProtocolType, dev.PropObjShortAddress.get_L(), dev.DeviceType, dev.get_AP()));

                return IWP.W;

                #endregion Simulator devices
            }
            else if (dev.get_ShortAddress() >= 64)
            {
                return IWP.P;
            }

            DWP found = this.aab(dev.ProtocolType, dev.get_ShortAddress());

            // Take over the device id of the configuration
            HAP config = this.tk.Configs.yu(dev.ProtocolType, dev.get_ShortAddress());
            if (config != null)
            {
                dev.DeviceId = config.DeviceId;
            }
            else
            {
                dev.DeviceId = Guid.Empty;
            }

            if (found != null)
            {
                // The stored random address is copied from the scan first. When the scan reported
                // a non-zero value, it is then overwritten with the flag below, so the same rule
                // applies as for new devices.
                found.PropObjRandomAddress.set_L(dev.PropObjRandomAddress.get_L());
                if (dev.PropObjRandomAddress.get_L() != 0)
                {
                    found.PropObjRandomAddress.set_L(DH.YH.S);
                }

                found.DeviceType = dev.DeviceType;
                found.IsScanConfirmed = true;

                // Does the configured device type differ?
                if (config != null &&
                    config.DeviceType != found.DeviceType)
                {
                    this.tk?.V(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.SerialNumberUpdated, this.tk.Id, found.DeviceId, this.tk.LineNo,
                        found.ProtocolType, found.PropObjShortAddress.get_L(), found.DeviceType, found.get_AP()));
                }

                // The Online event is raised only on a status change that ends in a non-zero
                // state. A change to offline raises nothing here.
                if ((found.get_I() != dev.get_I()) || (found.get_AP() != dev.get_AP())) // Status changed
                {
                    found.BP(dev.get_I());
                    found.CP(dev.get_AP());

                    if (found.get_I() != 0)
                    {
                        this.tk?.V(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Online, this.tk.Id, dev.DeviceId, this.tk.LineNo,
                            dev.ProtocolType, dev.PropObjShortAddress.get_L(), dev.DeviceType, dev.get_AP()));
                    }
                }

                return IWP.K;
            }
            else
            {
                if (dev.PropObjRandomAddress.get_L() != 0)
                {
                    dev.PropObjRandomAddress.set_L(DH.YH.S);
                }

                // Read configuration
                config = this.tk.Configs.yu(dev.ProtocolType, dev.get_ShortAddress());

                if (config != null)
                {
                    if (config.DeviceType != dev.DeviceType)
                    {
                        this.tk?.V(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.SerialNumberUpdated, this.tk.Id, dev.DeviceId, this.tk.LineNo,
                            dev.ProtocolType, dev.PropObjShortAddress.get_L(), dev.DeviceType, dev.get_AP()));
                    }

                    // The configuration is applied only after the type-mismatch event. That event
                    // therefore reports the scanned device type, not the configured one.
                    dev.I(config);
                }

                dev.set_W(this);
                dev.Parent = this;
                dev.IsScanConfirmed = true;

                this.DeviceList.Add(dev);
                this.tk?.V(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.ScanFoundNew, this.tk.Id, dev.DeviceId, this.tk.LineNo,
                    dev.ProtocolType, dev.PropObjShortAddress.get_L(), dev.DeviceType, dev.get_AP()));

                if (dev.get_I() != 0)
                {
                    this.tk?.V(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.Online, this.tk.Id, dev.DeviceId, this.tk.LineNo,
                        dev.ProtocolType, dev.PropObjShortAddress.get_L(), dev.DeviceType, dev.get_AP()));
                }

                return IWP.W;
            }
        }

        /// <summary>
        /// Removes given device out of the house keeper NULL removes them all out of the datalist \n
        /// The bool looseOnline indicates that when we do not want to remove the device out of communications, but out of the manager only
        /// </summary>
        public void S(DWP dev, bool looseOnline)
        {
            // Removes only the first reference-equal entry. Passing null removes the first null
            // slot, if there is one.
            for (int iLoop = 0; iLoop < this.DeviceList.Count; iLoop++)
            {
                if ((iLoop < this.DeviceList.Count) && (this.DeviceList[iLoop] == dev))
                {
                    this.S(iLoop, looseOnline);
                    return;
                }
            }
        }

        /// <summary>
        /// Clears the device list
        /// </summary>
        public void S()
        {
            HashSet<DaliProtocolType> protocolsInDevices = new HashSet<DaliProtocolType>();

            // Each distinct protocol is recorded so that one ScanTotalComplete event per protocol
            // can be raised after all devices are disposed. 255 stands for no specific address.
            for (int iLoop = 0; iLoop < this.DeviceList.Count; iLoop++)
            {
                if (iLoop < this.DeviceList.Count)
                {
                    DWP dev = this.DeviceList[iLoop];

                    if (dev != null)
                    {
                        if (!protocolsInDevices.Contains(dev.ProtocolType))
                        {
                            protocolsInDevices.Add(dev.ProtocolType);
                        }

                        dev.set_W(null);
                        dev.Parent = null;
                        dev.Dispose();
                    }
                }
            }

            foreach (DaliProtocolType protocol in protocolsInDevices)
            {
                this.tk?.V(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.ScanTotalComplete, this.tk.Id, Guid.Empty, this.tk.LineNo,
                    protocol, 255, DaliDeviceType.Unknown, false));
            }

            // The list is cleared only after the events, so nothing is removed while it is being
            // iterated.
            this.DeviceList.Clear();
        }

        /// <summary>
        /// Removes the first instance of the device found \n
        /// The bool looseOnline indicates that when we do not want to remove the device out of communications, but out of the manager only
        /// </summary>
        public void S(DaliProtocolType protocol, byte shortAddress, bool looseOnline)
        {
            // Iterates backwards so that RemoveAt leaves the remaining indices valid. This removes
            // every match, not only the first.
            for (int iLoop = this.DeviceList.Count - 1; iLoop >= 0; iLoop--)
            {
                if (iLoop < this.DeviceList.Count)
                {
                    DWP dev = this.DeviceList[iLoop];

                    if ((dev != null) && (dev.ProtocolType == protocol) && (dev.PropObjShortAddress.get_L() == shortAddress))
                    {
                        this.S(iLoop, looseOnline);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the device on the indicated device list position \n
        /// The bool looseOnline indicates that when we do not want to remove the device out of communications, but out of the manager only
        /// </summary>
        public void S(int index, bool looseOnline)
        {
            if ((index < 0) || (index >= this.DeviceList.Count))
            {
                return;
            }

            DWP dev = this.DeviceList[index];
            if (dev != null)
            {
                // Intiate an offline sequence if any of it's resources are online
                if (dev.get_I() != 0)
                {
                    dev.set_I(DaliDeviceState.Offline);
                }

                this.tk?.V(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.InitiateOffline, this.tk.Id, dev.DeviceId, this.tk.LineNo,
                    dev.ProtocolType, dev.PropObjShortAddress.get_L(), dev.DeviceType, dev.get_AP()));

                // Remove device if it's off-line
                if (dev.get_I() & looseOnline)
                {
                    // Happens when device is reinitialized
                    if (dev is GWP)
                    {
                        dev.PropObjValuesInitialized.L(1, DH.YH.S, false);
                    }

                    return;
                }

                // Guards against the list having shrunk during the event raised above.
                if (index < this.DeviceList.Count)
                {
                    this.DeviceList.RemoveAt(index);
                }

                this.tk?.V(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.InitiateFinish, this.tk.Id, dev.DeviceId, this.tk.LineNo,
                    dev.ProtocolType, dev.PropObjShortAddress.get_L(), dev.DeviceType, dev.get_AP()));

                // Detached from this manager before disposal, so the disposed device keeps no
                // back-reference.
                dev.set_W(null);
                dev.Parent = null;
                dev.Dispose();

                this.tk?.nd.T();
            }
        }

        /// <summary>
        /// Find a device in a list
        /// </summary>
        /// <param name="protocol"> </param>
        /// <param name="address"> </param>
        public DWP aab(DaliProtocolType protocol, byte address)
        {
            for (int iLoop = this.DeviceList.Count - 1; iLoop >= 0; iLoop--)
            {
                if (iLoop < this.DeviceList.Count)
                {
                    DWP dev = this.DeviceList[iLoop];

                    if ((dev != null) && (dev.ProtocolType == protocol) && (dev.PropObjShortAddress.get_L() == address))
                    {
                        return dev;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Find a device in a list
        /// </summary>
        public DWP S(Guid deviceId)
        {
            for (int iLoop = this.DeviceList.Count - 1; iLoop >= 0; iLoop--)
            {
                if (iLoop < this.DeviceList.Count)
                {
                    DWP dev = this.DeviceList[iLoop];

                    if ((dev != null) && (dev.DeviceId == deviceId))
                    {
                        return dev;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Checks wether the group contains the given address
        /// </summary>
        public bool S(DaliProtocolType protocol, DaliAddressType addressType, byte groupNumber)
        {
            for (int iLoop = this.DeviceList.Count - 1; iLoop >= 0; iLoop--)
            {
                if (iLoop < this.DeviceList.Count)
                {
                    DWP dev = this.DeviceList[iLoop];

                    if ((dev != null) && (dev.ProtocolType == protocol))
                    {
                        // If it contains our address
                        if ((addressType == DaliAddressType.Group) &&
                            (dev.I(groupNumber)))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Provide a DALI device the light answer of a DALI query
        /// </summary>
        public void S(DaliProtocolType protocol, DaliAddressType addressType, byte groupNumber, DH daliQueryData)
        {
            if (daliQueryData == null)
            {
                throw new ArgumentNullException("daliQueryData");
            }

            foreach (DWP dev in this.DeviceList)
            {
                if (MatchesAddress(dev, protocol, addressType, groupNumber))
                {
                    dev.I(daliQueryData);
                }
            }
        }

        /// <summary>
        /// Gets first empty slot in the device list
        /// </summary>
        public byte aac(DaliProtocolType protocol, byte startAddress)
        {
            // Returns the first unused short address from startAddress to 63. It returns 0xFF when
            // all are taken or when startAddress is 64 or more.
            for (byte iAddress = startAddress; iAddress < 64; iAddress++)
            {
                if (this.aab(protocol, iAddress) is null)
                {
                    return iAddress;
                }
            }

            return 0xFF;
        }

        /// <summary>
        /// Gets first empty or offline slot in the device list \n
        /// <see cref="DaliProtocolType.DaliStandard"/>
        /// </summary>
        public byte V(DaliProtocolType protocol, byte startAddress)
        {
            for (byte iAddress = startAddress; iAddress < 64; iAddress++)
            {
                DWP found = this.aab(protocol, iAddress);
                if (found is null)
                {
                    return iAddress;
                }

                // An occupied address still counts as free when its device state equals TWP.K.
                if (found.get_I() == DWP.TWP.K)
                {
                    return iAddress;
                }
            }

            return 0xFF;
        }

        /// <summary>
        /// Gets first device with subaddress available
        /// </summary>
        public DWP aag(DaliProtocolType protocol, byte startAddress, bool onlyOnline)
        {
            for (int iLoop = 0; iLoop < this.DeviceList.Count; iLoop++)
            {
                if (iLoop < this.DeviceList.Count)
                {
                    DWP device = this.DeviceList[iLoop];

                    // Only devices with a short address in the range startAddress to 63 qualify.
                    // The onlyOnline value must equal get_KP() exactly, so false selects devices
                    // where it is false.
                    if ((device != null) && (device.ProtocolType == protocol)
                        && (device.PropObjShortAddress.get_L() >= startAddress && device.PropObjShortAddress.get_L() < 64)
                        && (device.get_KP() == onlyOnline))
                    {
                        return device;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets currently active device
        /// </summary>
        public DWP S(ref int pos, DaliProtocolType protocol, DH.TH level, out BCP reason)
        {
            // The reason defaults to S when nothing is found. The population-level pass keeps that
            // default even when it returns a device, because it does not set the reason.
            reason = BCP.S;

            // Nothing to do when there are no devices
            if (this.DeviceList.Count == 0)
            {
                return null;
            }

            DWP result = null;

            // Can we send a request to a device where we wait for reply?
            int offset = this.GuardIndex(pos);

            // Round-robin scan: starts at the last served position and visits each list slot at
            // most once, wrapping to index 0 when the end is passed. The second bound check stops
            // the loop if the list shrank to empty while iterating.
            for (int iLoop = 0; iLoop < this.DeviceList.Count; iLoop++)
            {
                if (offset >= this.DeviceList.Count)
                {
                    offset = 0;
                }

                if (offset >= this.DeviceList.Count)
                {
                    break;
                }

                DWP dev = this.DeviceList[offset];
                if ((dev != null) && dev.get_BP() && (dev.get_WP()))
                {
                    result = dev;
                    // The caller's position is updated only on a hit, so the next call resumes at
                    // the device that was just served.
                    pos = offset;
                    reason = BCP.P;
                    break;
                }

                offset++;
            }

            if (result != null)
            {
                return result;
            }

            // Can we update a device on a single instruction?
            offset = this.GuardIndex(pos);
            for (int iLoop = 0; iLoop < this.DeviceList.Count; iLoop++)
            {
                if (offset >= this.DeviceList.Count)
                {
                    offset = 0;
                }

                if (offset >= this.DeviceList.Count)
                {
                    break;
                }

                DWP dev = this.DeviceList[offset];
                if (dev != null && dev.get_BP() && (dev.UpdateJobQueue.Count > 0))
                {
                    result = dev;

                    pos = offset;
                    reason = BCP.P;
                    break;
                }

                offset++;
            }

            if (result != null)
            {
                return result;
            }

            // Can we send a request to a device?
            offset = this.GuardIndex(pos);
            for (int iLoop = 0; iLoop < this.DeviceList.Count; iLoop++)
            {
                if (offset >= this.DeviceList.Count)
                {
                    offset = 0;
                }

                if (offset >= this.DeviceList.Count)
                {
                    break;
                }

                if (CanRequest(this.DeviceList[offset], protocol))
                {
                    result = this.DeviceList[offset];
                    pos = offset;
                    reason = BCP.W;
                    break;
                }

                offset++;
            }

            if (result != null)
            {
                return result;
            }

            // Delay a little when a many devices does not respond
            if (this.nextRequestTime > HighResolutionCounter.Microseconds)
            {
                return null;
            }

            // Can we send a request to a online device with a population on or above the percentage corresponding with the level?
            offset = this.GuardIndex(pos);
            for (int iLoop = 0; iLoop < this.DeviceList.Count; iLoop++)
            {
                if (offset >= this.DeviceList.Count)
                {
                    offset = 0;
                }

                if (offset >= this.DeviceList.Count)
                {
                    break;
                }

                if (CanRequestOnLevel(this.DeviceList[offset], protocol, level, true))
                {
                    result = this.DeviceList[offset];
                    pos = offset;
                    break;
                }

                offset++;
            }

            if (result != null)
            {
                return result;
            }

            // Can we re-request a device?
            offset = this.GuardIndex(pos);
            for (int iLoop = 0; iLoop < this.DeviceList.Count; iLoop++)
            {
                if (offset >= this.DeviceList.Count)
                {
                    offset = 0;
                }

                if (offset >= this.DeviceList.Count)
                {
                    break;
                }

                if (CanReRequest(this.DeviceList[offset]))
                {
                    result = this.DeviceList[offset];
                    // Before the device is returned, its next re-request time is pushed out by an
                    // interval that grows with the list size.
                    result.E(this.GetRequestInterval(), false);
                    pos = offset;
                    reason = BCP.K;
                    break;
                }

                offset++;
            }

            // When no device can be communicated with
            if (result == null)
            {
                // Set only when every pass found nothing. The later passes are then skipped for
                // 500 ms, so an idle or unresponsive line is not searched on every call.
                this.nextRequestTime = TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, 500);
            }

            return result;
        }

        /// <summary>
        /// Returns the total devices with the given address within this or all protocols line
        /// </summary>
        public int aad(DaliProtocolType protocol, byte shortAddress)
        {
            int amount = 0;

            // Check duplicates
            foreach (DWP dev in this.DeviceList)
            {
                if (dev.ProtocolType == protocol &&
                    dev.PropObjShortAddress.get_L() == shortAddress)
                {
                    amount++;
                }
            }

            return amount;
        }

        /// <summary>
        /// Returns the total amount of devices
        /// </summary>
        public int S(DaliProtocolType protocol)
        {
            int amount = 0;

            // Count devices
            foreach (DWP dev in this.DeviceList)
            {
                if (dev.ProtocolType == protocol)
                {
                    amount++;
                }
            }

            return amount;
        }

        /// <summary>
        /// Returns the total amount of online devices
        /// </summary>
        public int V(DaliProtocolType protocol)
        {
            int amount = 0;

            // Count devices
            foreach (DWP dev in this.DeviceList)
            {
                if ((dev.ProtocolType == protocol) &&
                    !dev.CP())
                {
                    amount++;
                }
            }

            return amount;
        }

        /// <summary>
        /// Deliver a device property read event to the arm, in other words it is readed from a device
        /// </summary>
        public void P(DaliDevicePropertyEventArgs e)
        {
            if (e is null)
            {
                return;
            }

            e.LineNo = this.tk.LineNo;
            e.LineEngineId = this.tk.Id;
            tk.J(e);
        }

        /// <summary>
        /// Send device event to daliarm \n
        /// When the online parameter is set on false the offline should be called first
        /// </summary>
        public void K(DaliProtocolType protocol, byte address, DaliDeviceState state, bool objectIndex, bool values, System.Guid deviceId, DaliDeviceType deviceType)
        {
            // Offline devices without values are dropped from the list instead of reported when
            // this option is on. No InitiateOffline event is sent on this path.
            if (this.RemoveOfflineDevicesWithoutConfig && (state == Torverex.Dali.Engine.DaliDeviceState.Offline) && !values)
            {
                this.S(protocol, address, true);
                return;
            }

            tk.V(new DaliDevicesEventArgs(state == DaliDeviceState.Online ? DaliDevicesEventArgs.DevicesEventType.Online : DaliDevicesEventArgs.DevicesEventType.InitiateOffline, tk.Id, deviceId,
                tk.LineNo, protocol, address, deviceType, objectIndex));
        }

        /// <summary>
        /// Send device event to daliarm
        /// </summary>
        public void W(DaliProtocolType protocol, byte address, Guid deviceId, DaliDeviceType deviceType, bool isSimulator)
        {
            tk.V(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.DeviceLost, tk.Id, deviceId,
                tk.LineNo, protocol, address, deviceType, isSimulator));
        }

        /// <summary>
        /// Returns the total number of lights without config values, also in the case when there are emergency devices without lightning
        /// </summary>
        public void V(out int daliCount, out int digitalCount)
        {
            this.tk.Devices.J(out int configuredDali, out int configuredDigital);
            // Free slots per protocol are 64 minus the configured count, clamped at 0. For
            // example, 50 configured gives 14 and 70 configured gives 0.
            daliCount = configuredDali >= 64 ? 0 : 64 - configuredDali;
            digitalCount = configuredDigital >= 64 ? 0 : 64 - configuredDigital;
        }

        /// <summary>
        /// Returns the amount of DALI and DALI_2 devices
        /// </summary>
        public void J(out int dali, out int digital)
        {
            dali = 0;
            digital = 0;

            foreach (DWP dev in this.DeviceList)
            {
                switch (dev.ProtocolType)
                {
                    case DaliProtocolType.DaliStandard:
                        dali++;
                        break;

                    case DaliProtocolType.DALI_2:
                        digital++;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the scan confirmed boolean for all devices of the given protocol
        /// </summary>
        internal void S(DaliProtocolType protocol, bool isScanConfirmed)
        {
            foreach (DWP dev in this.DeviceList)
            {
                if (dev.ProtocolType == protocol)
                {
                    dev.IsScanConfirmed = isScanConfirmed;
                }
            }
        }

        /// <summary>
        /// Deletes all offline devices which are not scan confirmed
        /// </summary>
        internal void aah(DaliProtocolType protocol)
        {
            // Walks backwards because S(i, true) may remove the entry at i. The element is read
            // from the parent's Devices list by the same index, so this relies on that list lining
            // up with this one.
            for (int i = this.DeviceList.Count - 1; i >= 0; i--)
            {
                DWP dev = this.tk.Devices.DeviceList[i];

                if (((dev != null) && (dev.ProtocolType == protocol)) &&
                    (!dev.IsScanConfirmed && !dev.get_I()))
                {
                    this.S(i, true);
                }
            }
        }

        /// <summary>
        /// Set the timestamp of the communication to the engine on all devices
        /// </summary>
        internal void U()
        {
            for (int iLoop = 0; iLoop < this.DeviceList.Count; iLoop++)
            {
                this.DeviceList[iLoop].O(this);
            }
        }

        /// <summary>
        /// Determines if any device with a given address has a lost address event
        /// </summary>
        internal void S(BG e)
        {
            if (e is null)
            {
                // The name passed here does not match the parameter e.
                throw new ArgumentNullException("propertyReadEvent");
            }

            bool deviceDataChanged = false;

            foreach (DWP dev in this.DeviceList)
            {
                if (dev == null)
                {
                    continue;
                }

                if (MatchesAddress(dev, e.ProtocolType, e.AddressType, e.Address))
                {
                    // A false return from the device stops the scan of the remaining devices. Data
                    // already changed is still propagated below.
                    if (!dev.M(e, this, ref deviceDataChanged))
                    {
                        break;
                    }
                }
            }

            // When any device changed, every device gets H(), not only the matching ones.
            if (deviceDataChanged)
            {
                foreach (DWP dev in this.DeviceList)
                {
                    dev?.H();
                }
            }
        }

        /// <summary>
        /// Guards the given index so that it exist in the list
        /// </summary>
        private int GuardIndex(int index)
        {
            // Out-of-range positions fall back to 0, including those left behind after devices
            // were removed. For example, pos 7 with a 5-item list restarts at 0.
            if ((index < 0) || (index >= this.DeviceList.Count))
            {
                index = 0;
            }

            return index;
        }

        /// <summary>
        /// Dynamic time between the same device requests
        /// </summary>
        private long GetRequestInterval()
        {
            // Interval steps by device count. Fewer than 20 devices gives 180, 20 to 39 gives 270,
            // and 40 or more gives 360. A larger line therefore re-requests each device less
            // often.
            if (this.DeviceList.Count < 20)
            {
                return 180;
            }
            else if (this.DeviceList.Count < 40)
            {
                return 270;
            }
            else
            {
                return 360;
            }
        }

        /// <summary>
        /// Verifies that a device matches the passed device configuration
        /// </summary>
        private static bool MatchesAddress(DWP device, DaliProtocolType protocol, DaliAddressType addressType, byte address)
        {
            if (device == null || device.ProtocolType != protocol)
            {
                return false;
            }

            bool isFound = false;

            switch (addressType)
            {
                case DaliAddressType.Broadcast:
                    if (device.CP())
                    {
                        isFound = true;
                    }

                    break;

                case DaliAddressType.Group:
                    if (device.I(address))
                    {
                        isFound = true;
                    }

                    break;

                case DaliAddressType.Single:
                    if (device.J(address))
                    {
                        isFound = true;
                    }

                    break;

                // Bulk addressing matches every device of the protocol.
                case DaliAddressType.Bulk:
                    isFound = true;
                    break;
            }

            return isFound;
        }

        /// <summary>
        /// Returns wether device is online, has any settings and database is loaded
        /// </summary>
        private static bool CanRequest(DWP device, DaliProtocolType protocol)
        {
            if (device is null)
            {
                return false;
            }

            if (device.get_BP() == false)
            {
                return false;
            }

            // Protocol filtering applies only when DALI or DALI_2 is requested. Any other value,
            // None included, accepts devices of every protocol.
            if (protocol != DaliProtocolType.None &&
                (protocol == DaliProtocolType.DaliStandard ||
                protocol == DaliProtocolType.DALI_2) &&
                device.ProtocolType != protocol)
            {
                return false;
            }

            return device.Properties.xv();
        }

        /// <summary>
        /// Returns wether device is online, has settings, database is loaded AND a active on the given population level
        /// </summary>
        private static bool CanRequestOnLevel(DWP device, DaliProtocolType protocol, DH.TH level, bool mustBeOnline)
        {
            if (device is null)
            {
                return false;
            }

            if (device.get_BP() == false)
            {
                return false;
            }

            if (protocol != DaliProtocolType.None &&
                (protocol == DaliProtocolType.DaliStandard ||
                protocol == DaliProtocolType.DALI_2) &&
                device.ProtocolType != protocol)
            {
                return false;
            }

            return device.Properties.K(level, mustBeOnline);
        }

        /// <summary>
        /// Returns wether device can be re-requested after the given ts has passed
        /// </summary>
        private static bool CanReRequest(DWP device)
        {
            if (device is null)
            {
                return false;
            }

            // A device is due once its stored time, in microseconds, has passed.
            return device.sb < HighResolutionCounter.Microseconds;
        }

        #endregion Methods

        public enum IWP
        {
            P = 0,
            K = 1,
            W = 2,
        }

        public enum BCP
        {
            P = 0,
            K = 1,
            W = 2,
            S = 3,
        }
    }
}
