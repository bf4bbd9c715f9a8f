/*
 * Declares the contracts and binary shapes shared by the device-management code. Configured system
 * devices are paired with live devices into managed entries. IManagedDeviceRegistry exposes the
 * operations and change events for those entries. IDeviceMatchingStrategy receives the lookup
 * lists and dictionaries through Initialize, then reports each add, remove or reassignment as a
 * bool plus caller-supplied lists of affected entries. Remote ENet devices are reached through
 * handler and manager interfaces. The enums fix their underlying widths, and the Pack = 1 structs
 * have no padding, so their marshaled size is the plain sum of their field widths.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
    /// <summary>
    /// Registry pairing configuration-side ISystemDevice objects with runtime ILiveDevice objects;
    /// each pairing is surfaced as an IManagedDeviceEntry, and some entries are also reported
    /// separately as endpoints (EIP).
    /// </summary>
    internal interface IManagedDeviceRegistry
    {
        /// <summary>
        /// Takes a whole collection rather than one device, matching the SystemDevicesAdded event,
        /// whose ValueEventArgs carries an ICollection of the same type.
        /// </summary>
        void AddSystemDevices(System.Collections.Generic.ICollection<Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice> systemDevices);
        /// <summary>
        /// Pairs a known live device with a chosen system device; the strategy's AssignLiveDevice
        /// has the same two inputs plus the change lists.
        /// </summary>
        void AssignLiveDevice(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice liveDevice, Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice);
        void RemoveSystemDevices(System.Collections.Generic.ICollection<Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice> systemDevices);
        /// <summary>
        /// Accepts the generic accessor base, so any attribute type reaches the registry; telling
        /// address attributes apart is left to the strategy's IsAddressAttribute.
        /// </summary>
        void HandleAttributeAdded(Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase attribute);
        void HandleAttributeChanged(Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase attribute);
        /// <summary>
        /// Swaps the pairing rules at runtime; the strategy's Initialize is the member that
        /// receives the lookup collections it works on.
        /// </summary>
        void SetMatchingStrategy(IDeviceMatchingStrategy matchingStrategy);

        int EndpointDevicesCount { get; }
        bool IsMuted { get; }

        /// <summary>
        /// Passes a bare bool as the event argument instead of an EventArgs subclass.
        /// </summary>
        event EventHandler<bool> IsMutedChanged;
        /// <summary>
        /// Managed entries and endpoint entries have separate change events, so a listener
        /// interested in both must subscribe twice.
        /// </summary>
        event EventHandler<Torverex.Contracts.Internal.EventArgs.ListChangedEventArgs<IManagedDeviceEntry>> ManagedDevicesChanged;
        event EventHandler<Torverex.Contracts.Internal.EventArgs.ListChangedEventArgs<IManagedDeviceEntry>> EndpointDevicesChanged;
        event EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<System.Collections.Generic.ICollection<Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice>>> SystemDevicesAdded;
        event EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<System.Collections.Generic.ICollection<Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice>>> SystemDevicesRemoved;

        IManagedDeviceEntry GetManagedDeviceForSystemDevice(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice);
        Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase GetAddressAttributeForSystemDevice(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice);
        /// <summary>
        /// Try-style lookup. The address is returned as object because its type depends on the
        /// device, so callers check the bool before using or casting emptyAddress.
        /// </summary>
        bool GetEmptyAddress(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice, out object emptyAddress);
        EIP[] GetEndpointDevices();
        IManagedDeviceEntry[] GetManagedDevices();
        IManagedDeviceEntry GetManagedDeviceForLiveDevice(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice liveDevice);
        IManagedDeviceEntry GetParentManagedDevice(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice liveDevice);
        IManagedDeviceEntry GetParentDevice(IManagedDeviceEntry managedDevice);
        IManagedDeviceEntry GetManagedBusInterface(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveBusInterface busInterface);
        EIP GetEndpointDevice(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice liveDevice);
        /// <summary>
        /// Returns success as a bool, unlike AssignSystemDevice below, which takes only a Guid and
        /// returns nothing.
        /// </summary>
        bool TryAssignSystemDevice(IManagedDeviceEntry managedDevice, Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice);
        void UnassignSystemDevice(IManagedDeviceEntry managedDevice);
        void AssignSystemDevice(IManagedDeviceEntry managedDevice, Guid systemDeviceId);

        void SetMuted(bool mute);
        /// <summary>
        /// The ISystemDeviceType is supplied with the live device and is passed on to the
        /// strategy's AddLiveDevice, which can report the system device it matched.
        /// </summary>
        void AddLiveDevice(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice liveDevice, Torverex.Devices.Contracts.Internal.Configuration.Types.ISystemDeviceType type);
        void RemoveLiveDevice(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice liveDevice);
        Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.ILiveENet2InterfaceSympholight[] GetSympholightInstances();
    }

    /// <summary>
    /// The ushort base sets the stored width to two bytes, so a cast from a raw value can yield
    /// numbers outside 0–5.
    /// </summary>
    internal enum TransferState : ushort
    {
        Idle = 0,
        Preparing = 1,
        Sending = 2,
        Receiving = 3,
        Completed = 4,
        Failed = 5
    }

    /// <summary>
    /// Holds the pairing rules the registry delegates to. Most mutating members return a bool and
    /// fill caller-supplied lists instead of raising events themselves.
    /// </summary>
    internal interface IDeviceMatchingStrategy
    {
        /// <summary>
        /// List and Dictionary are reference types, so the strategy works on the same collection
        /// objects the caller passes in, not on copies; entries changed through them are visible to
        /// the caller.
        /// </summary>
        void Initialize(System.Collections.Generic.List<EIP> endpointDevices, System.Collections.Generic.Dictionary<Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice, EIP> endpointDevicesByLiveDevice, System.Collections.Generic.Dictionary<Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice, EIP> endpointDevicesBySystemDevice, System.Collections.Generic.List<IManagedDeviceEntry> managedDevices, System.Collections.Generic.Dictionary<Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice, IManagedDeviceEntry> managedDevicesByLiveDevice, System.Collections.Generic.Dictionary<Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice, IManagedDeviceEntry> managedDevicesBySystemDevice);
        /// <summary>
        /// Added and removed entries go into separate lists, with endpoints kept apart from managed
        /// devices, giving four output lists per call.
        /// </summary>
        bool AddSystemDevice(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice, System.Collections.Generic.List<IManagedDeviceEntry> addedDevices, System.Collections.Generic.List<IManagedDeviceEntry> removedDevices, System.Collections.Generic.List<IManagedDeviceEntry> addedEndpoints, System.Collections.Generic.List<IManagedDeviceEntry> removedEndpoints);
        /// <summary>
        /// Also reports through matchedSystemDevice which configured device, if any, the new live
        /// device was paired with.
        /// </summary>
        bool AddLiveDevice(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice liveDevice, Torverex.Devices.Contracts.Internal.Configuration.Types.ISystemDeviceType type, System.Collections.Generic.List<IManagedDeviceEntry> addedDevices, System.Collections.Generic.List<IManagedDeviceEntry> removedDevices, System.Collections.Generic.List<IManagedDeviceEntry> addedEndpoints, System.Collections.Generic.List<IManagedDeviceEntry> removedEndpoints, out Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice matchedSystemDevice);
        bool AssignLiveDevice(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice liveDevice, Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice, System.Collections.Generic.List<IManagedDeviceEntry> addedDevices, System.Collections.Generic.List<IManagedDeviceEntry> removedDevices, System.Collections.Generic.List<IManagedDeviceEntry> addedEndpoints, System.Collections.Generic.List<IManagedDeviceEntry> removedEndpoints);
        bool RemoveSystemDevice(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice, System.Collections.Generic.List<IManagedDeviceEntry> addedDevices, System.Collections.Generic.List<IManagedDeviceEntry> removedDevices, System.Collections.Generic.List<IManagedDeviceEntry> addedEndpoints, System.Collections.Generic.List<IManagedDeviceEntry> removedEndpoints);
        bool RemoveLiveDevice(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice liveDevice, System.Collections.Generic.List<IManagedDeviceEntry> addedDevices, System.Collections.Generic.List<IManagedDeviceEntry> removedDevices, System.Collections.Generic.List<IManagedDeviceEntry> addedEndpoints, System.Collections.Generic.List<IManagedDeviceEntry> removedEndpoints);
        bool IsAddressAttribute(Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase attribute);
        /// <summary>
        /// The only member with "changed" lists as well, because an address edit can alter an
        /// existing entry without adding or removing it.
        /// </summary>
        bool HandleAddressChanged(Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase attribute, System.Collections.Generic.List<IManagedDeviceEntry> addedDevices, System.Collections.Generic.List<IManagedDeviceEntry> removedDevices, System.Collections.Generic.List<IManagedDeviceEntry> changedDevices, System.Collections.Generic.List<IManagedDeviceEntry> addedEndpoints, System.Collections.Generic.List<IManagedDeviceEntry> removedEndpoints, System.Collections.Generic.List<IManagedDeviceEntry> changedEndpoints);
        bool CanAssign(IManagedDeviceEntry managedDevice, Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice);
        bool GetEmptyAddress(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice, out object emptyAddress);
        Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase GetAddressAttribute(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice);
        /// <summary>
        /// Nullable result: callers must handle a third, null outcome beyond true and false.
        /// </summary>
        bool? IsAddressed(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice);
    }

    /// <summary>
    /// With Pack = 1 and the default ANSI character set, the marshaled size is 8+8+2+4+2+4+4×5 = 48
    /// bytes of numbers, plus 16 for DeviceName and 1 for Flags, which gives 65 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct DeviceInfoRecord
    {
        public ulong SerialNumber;
        public ulong MacAddress;
        public ushort ProductId;
        public uint ProductVersion;
        public ushort BootloaderId;
        public uint BootloaderVersion;
        public uint Uptime;
        public uint IpAddress;
        public uint SubnetMask;
        public uint Gateway;
        public uint DnsServer;
        /// <summary>
        /// Marshaled as a fixed 16-byte inline buffer. The last slot holds the terminator, so at
        /// most 15 characters survive marshaling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string DeviceName;
        public byte Flags;
    }

    internal enum UpdateStep : ushort
    {
        None = 0,
        Connecting = 1,
        Erasing = 2,
        Writing = 3,
        Verifying = 4,
        Rebooting = 5,
        Finished = 6,
        Failed = 7
    }

    /// <summary>
    /// Single-bit values that combine: for example, Connected | Configured gives 3, and Error can
    /// be set alongside either.
    /// </summary>
    [Flags]
    internal enum ConnectionFlags : byte
    {
        None = 0,
        Connected = 1,
        Configured = 2,
        Error = 4
    }

    /// <summary>
    /// Split into a test and an action so a caller such as IRemoteDeviceManager.TryFindDevice can
    /// check CanHandle before Handle is invoked.
    /// </summary>
    internal interface IRemoteDeviceHandler
    {
        bool CanHandle(Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice device);
        void Handle(Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice device);
    }

    /// <summary>
    /// Each response value is its request plus one (16/17, 32/33, 48/49), so the high nibble
    /// selects the operation and the low bit marks a reply.
    /// </summary>
    internal enum JUP : byte
    {
        Timeout = 0,
        Discovery = 16,
        DiscoveryResponse = 17,
        Get = 32,
        GetResponse = 33,
        Set = 48,
        SetResponse = 49
    }

    internal interface IDisplayTextProvider
    {
        string ToDisplayText();
    }

    /// <summary>
    /// Instance fields pack to 4+4+1+8×4+1+2+1+1+4 = 50 bytes. LinkState takes one byte because its
    /// enum is byte-based.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct PlaybackStatusRecord
    {
        /// <summary>
        /// Static, so not part of the instance layout or its marshaled size.
        /// </summary>
        public static uint Size;
        public uint Version;
        public uint Index;
        public byte Mode;
        public long StartTime;
        public long EndTime;
        public long CurrentTime;
        public long Duration;
        public byte Priority;
        public ushort ChannelCount;
        public LinkState LinkState;
        public byte Reserved;
        public uint Checksum;
    }

    /// <summary>
    /// Bidirectional equals Input | Output numerically (1 | 2 = 3), although the enum has no Flags
    /// attribute.
    /// </summary>
    internal enum PortDirection : byte
    {
        None = 0,
        Input = 1,
        Output = 2,
        Bidirectional = 3
    }

    internal enum ParameterType : ushort
    {
        None = 0,
        Boolean = 1,
        Integer = 2,
        Float = 3,
        Text = 4
    }

    /// <summary>
    /// Packed size is 4+1+4+2+1+1+2+2+4+4+4 = 29 bytes; the static Size field adds nothing to it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct PortStatusRecord
    {
        public static uint Size;
        public uint PortIndex;
        public LinkState LinkState;
        public uint Speed;
        public ushort Mtu;
        public byte Duplex;
        public byte Reserved;
        public ushort VlanId;
        public ushort Flags;
        public uint BytesSent;
        public uint BytesReceived;
        public uint Errors;
    }

    /// <summary>
    /// Packed size is 4 + 16 (name buffer) + 4 single bytes + 2 + 2 single bytes = 28 bytes, the
    /// same layout as NodeInfoRecord.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct InterfaceInfoRecord
    {
        public uint Address;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Name;
        public byte Type;
        public byte MajorVersion;
        public byte MinorVersion;
        public byte PatchVersion;
        public ushort Build;
        public byte PortCount;
        public byte Status;
    }

    /// <summary>
    /// Has no StructLayout attribute, so default sequential layout applies. The fields are already
    /// naturally aligned (2, 2, 4), giving 8 bytes with no padding.
    /// </summary>
    internal struct UniverseRange
    {
        public ushort First;
        public ushort Count;
        public uint Offset;
    }

    internal enum MergeMode : ushort
    {
        None = 0,
        Htp = 1,
        Ltp = 2,
        Priority = 3,
        Latest = 4
    }

    /// <summary>
    /// Four uints, 16 bytes packed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct FirmwareHeader
    {
        public uint Magic;
        public uint Version;
        public uint Size;
        public uint Checksum;
    }

    internal enum LogLevel : ushort
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Debug = 4
    }

    internal interface ITypeProvider
    {
        Type GetTargetType();
    }

    internal enum DiscoveryState : ushort
    {
        Idle = 0,
        Searching = 1,
        Found = 2,
        Lost = 3
    }

    /// <summary>
    /// Has only a zero member, so any other byte stored in it has no name.
    /// </summary>
    internal enum ReservedCode : byte
    {
        None = 0
    }

    /// <summary>
    /// SystemDevice and LiveDevice are both settable, so an entry can be re-paired in place.
    /// Comparison is declared against IManagedDevice, not against this interface.
    /// </summary>
    internal interface IManagedDeviceEntry : Torverex.Devices.Contracts.Internal.DeviceManagement.IManagedDevice, System.IComparable<Torverex.Devices.Contracts.Internal.DeviceManagement.IManagedDevice>
    {
        Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice SystemDevice { get; set; }
        Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice LiveDevice { get; set; }
    }

    /// <summary>
    /// Three uints, 12 bytes packed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct DataBlockHeader
    {
        public uint Offset;
        public uint Length;
        public uint Checksum;
    }

    internal enum ConnectionType : ushort
    {
        None = 0,
        Tcp = 1,
        Udp = 2
    }

    /// <summary>
    /// Lookup goes through an IRemoteDeviceHandler, whose CanHandle decides which device
    /// TryFindDevice may return.
    /// </summary>
    internal interface IRemoteDeviceManager
    {
        event EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.Enums.ManagedENetDeviceEvent>> OnEvent;
        bool TryFindDevice(IRemoteDeviceHandler handler, out Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice device);
        /// <summary>
        /// The device is passed by ref, so the implementation can overwrite the caller's variable
        /// as well as release the device.
        /// </summary>
        void ReleaseDevice(ref Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice device);
        void RegisterBusInterface(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveBusInterface busInterface, RMP settings);
        void ResetBusInterfaces();
    }

    internal enum ResultCode : ushort
    {
        Success = 0,
        Failure = 1
    }

    /// <summary>
    /// No member has value 0, so a zero-initialized field of this type holds an unnamed value.
    /// </summary>
    internal enum ProtocolVersion : ushort
    {
        Version1 = 1
    }

    internal interface IENet2MessageHandler
    {
        Torverex.Devices.Contracts.Internal.Enet.Protocol.IENet2Message ENet2Message { get; }
        void Send();
        void Cancel();
    }

    internal interface IStateMachineOwner
    {
        void Start();
        NSP StateMachine { get; }
    }

    /// <summary>
    /// Values are grouped in separate numeric ranges (1–3, 10, 20–29, 60–63, 81–89) rather than
    /// numbered consecutively.
    /// </summary>
    internal enum ErrorCode : ushort
    {
        Ok = 0,
        Unknown = 1,
        InvalidArgument = 2,
        NotSupported = 3,
        Timeout = 10,
        InvalidHeader = 20,
        InvalidLength = 21,
        InvalidChecksum = 22,
        InvalidCommand = 23,
        InvalidParameter = 24,
        InvalidValue = 25,
        InvalidState = 26,
        InvalidAddress = 27,
        InvalidIndex = 28,
        InvalidSize = 29,
        StorageFull = 60,
        StorageError = 61,
        WriteFailed = 62,
        ReadFailed = 63,
        NetworkError = 81,
        NotConnected = 82,
        ConnectionRefused = 83,
        ConnectionReset = 84,
        AddressInUse = 85,
        HostUnreachable = 86,
        NetworkUnreachable = 87,
        Busy = 88,
        Aborted = 89
    }

    /// <summary>
    /// Commands fall into blocks: 1–3, 16–17, 512–517 and 4096–4099. Within each block, related
    /// commands are consecutive, such as GetInfo 16 and SetInfo 17.
    /// </summary>
    internal enum CommandId : uint
    {
        Ping = 1u,
        Reset = 2u,
        Reboot = 3u,
        GetInfo = 16u,
        SetInfo = 17u,
        ReadConfig = 4096u,
        WriteConfig = 4097u,
        ReadStatus = 4098u,
        WriteStatus = 4099u,
        FirmwareStart = 512u,
        FirmwareData = 513u,
        FirmwareEnd = 514u,
        FirmwareVerify = 515u,
        FirmwareApply = 516u,
        FirmwareAbort = 517u
    }

    internal interface IUpdateListener
    {
        void OnAdded(UXP item);
        void OnUpdated(UXP item);
        void OnRemoved(UXP item);
    }

    /// <summary>
    /// Field-for-field identical to InterfaceInfoRecord, so both marshal to the same 28-byte
    /// layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NodeInfoRecord
    {
        public uint Address;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Name;
        public byte Type;
        public byte MajorVersion;
        public byte MinorVersion;
        public byte PatchVersion;
        public ushort Build;
        public byte PortCount;
        public byte Status;
    }

    internal enum LinkState : byte
    {
        Unknown = 0,
        Down = 1,
        Up = 2
    }

    /// <summary>
    /// As with JUP, each response value is its request value plus one (170 and 171).
    /// </summary>
    internal enum FrameType : byte
    {
        None = 0,
        Data = 1,
        Acknowledge = 2,
        NotAcknowledge = 3,
        Sync = 170,
        SyncResponse = 171
    }

    internal interface IRdmParameterElement
    {
        Torverex.Devices.Rdm.Enum.RdmParameterId RdmParameterId { get; }
        Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId RdmModelElementId { get; }
    }

    internal enum ChannelMode : uint
    {
        Off = 0u,
        Input = 1u,
        Output = 2u,
        Passthrough = 3u
    }

    internal enum Polarity : byte
    {
        None = 0,
        Normal = 1,
        Inverted = 2
    }

    internal enum SyncSource : ushort
    {
        None = 0,
        Internal = 1,
        External = 2,
        Network = 3,
        Timecode = 4
    }

    internal enum DeviceCategory : ushort
    {
        Unknown = 0,
        Controller = 1,
        Interface = 2,
        Dimmer = 3,
        Fixture = 4,
        Sensor = 5,
        Switch = 6,
        Display = 7,
        Gateway = 8,
        Other = 9
    }

    /// <summary>
    /// Extended sits at 256, not 2, so code that walks consecutive values would not reach it.
    /// </summary>
    internal enum UniverseMode : ushort
    {
        Disabled = 0,
        Enabled = 1,
        Extended = 256
    }

    internal interface IConfigurationSaver
    {
        void StartSaveConfiguration(bool forceFileUpload);
    }

    internal enum OperationMode : int
    {
        Normal = 0,
        Test = 1,
        Maintenance = 2,
        Bootloader = 3
    }

    internal enum PowerState : byte
    {
        Unknown = 0,
        Off = 1,
        On = 2,
        Standby = 3,
        Error = 4
    }

    internal enum SortOrder : int
    {
        Ascending = 0,
        Descending = 1
    }

    internal enum Toggle : uint
    {
        Off = 0u,
        On = 1u
    }

    /// <summary>
    /// Both equals Rising | Falling numerically (1 | 2 = 3) without a Flags attribute.
    /// </summary>
    internal enum TriggerType : byte
    {
        None = 0,
        Rising = 1,
        Falling = 2,
        Both = 3
    }

    /// <summary>
    /// Packed to 4+1+1+4 = 10 bytes; natural alignment would pad Value to offset 8 and give 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct AckRecord
    {
        public static uint Size;
        public uint Sequence;
        public byte Result;
        public byte Reason;
        public uint Value;
    }

    internal enum PlaybackState : ushort
    {
        Stopped = 0,
        Playing = 1,
        Paused = 2,
        Recording = 3,
        Seeking = 4,
        Error = 5
    }

    internal enum OutputEnable : byte
    {
        Disabled = 0,
        Enabled = 1
    }

    internal enum NetworkMode : ushort
    {
        None = 0,
        Dhcp = 1,
        Static = 2,
        AutoIp = 3,
        Fallback = 4
    }

    internal enum LedState : byte
    {
        Off = 0,
        On = 1,
        Blinking = 2,
        Flashing = 3
    }

    internal enum RecordType : uint
    {
        Config = 1u,
        Status = 2u,
        Log = 3u,
        Firmware = 4u
    }

    internal enum SessionState : ushort
    {
        Closed = 0,
        Opening = 1,
        Open = 2,
        Closing = 3,
        Failed = 4
    }

    internal enum Priority : byte
    {
        Low = 0,
        Normal = 1,
        High = 2,
        Critical = 3
    }

    /// <summary>
    /// The high byte groups codes (0x01 connection, 0x02 transfer, 0x03 configuration), and each
    /// failure code is its success code OR-ed with Failed. For example, ConnectionOpened 256 |
    /// 0x1000 = 4352 = ConnectionOpenFailed, and ConfigSaved 769 | 0x1000 = 4865 =
    /// ConfigSaveFailed.
    /// </summary>
    [Flags]
    internal enum StatusCode : ushort
    {
        ConnectionOpened = 256,
        ConnectionOpenFailed = 4352,
        ConnectionClosed = 257,
        ConnectionCloseFailed = 4353,
        ConnectionReset = 258,
        ConnectionResetFailed = 4354,
        ConnectionTimeout = 259,
        ConnectionTimeoutFailed = 4355,
        ConnectionIdle = 260,
        TransferStarted = 512,
        TransferStartFailed = 4608,
        TransferProgress = 513,
        TransferProgressFailed = 4609,
        TransferCompleted = 514,
        TransferCompleteFailed = 4610,
        TransferPaused = 515,
        TransferResumed = 516,
        TransferCancelled = 517,
        TransferCancelFailed = 4613,
        TransferVerified = 518,
        ConfigLoaded = 768,
        ConfigLoadFailed = 4864,
        ConfigSaved = 769,
        ConfigSaveFailed = 4865,
        ConfigApplied = 770,
        ConfigApplyFailed = 4866,
        ConfigReset = 771,
        ConfigResetFailed = 4867,
        ConfigChanged = 772,
        ConfigCleared = 773,
        /// <summary>
        /// The only bit shared by every failure code, so testing 0x1000 separates failures from
        /// successes.
        /// </summary>
        Failed = 0x1000
    }

    /// <summary>
    /// Two uints, 8 bytes packed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct KeyValueRecord
    {
        public uint Key;
        public uint Value;
    }
}
