/*
 * Declares the shared contracts of this device layer: interfaces for bus device bookkeeping,
 * remote message tracking and network device management; enums that name protocol, status and
 * device codes; and structs that fix a byte layout for marshaling. All structs but one use
 * sequential layout with one-byte packing. Their size is therefore the plain sum of their field
 * widths, with fixed arrays and strings stored inline. Nothing here runs on its own. Implementers
 * of the interfaces and any code that marshals the structs depend on the declared values, widths
 * and field order staying exactly as they are.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections;
using System.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.Enums;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Common = Torverex.Contracts.Internal.Common;
using ContractEventArgs = Torverex.Contracts.Internal.EventArgs;
namespace A
{
    internal interface IDisplayTextProvider
    {
        string ToDisplayText();
    }
    /// <summary>
    /// Each callback is handed the OQM message it concerns, so a single observer can follow several
    /// outstanding messages at once and tell them apart.
    /// </summary>
    internal interface IRemoteMessageObserver
    {
        void OnSent(OQM message);
        void OnReplied(OQM message);
        void OnTimedOut(OQM message);
    }
    /// <summary>
    /// The UInt16 base type fixes the width at two bytes wherever this enum is stored or converted,
    /// even though only 0 and 1 are named.
    /// </summary>
    internal enum DiscoveryMode : UInt16
    {
        Off = 0x0000,
        On = 0x0001
    }
    /// <summary>
    /// Only DefaultDmx is given a value, so the others count up implicitly: DefaultRdm is 1,
    /// OverrideDmx is 2 and OverrideRdm is 3.
    /// </summary>
    internal enum PortMode : byte
    {
        DefaultDmx = 0x00,
        DefaultRdm,
        OverrideDmx,
        OverrideRdm
    }
    /// <summary>
    /// With one-byte packing the layout is the Length byte followed directly by 32 data bytes, 33
    /// bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LabelBuffer
    {
        public Byte Length;

        /// <summary>
        /// ByValArray stores the array inline. The marshaler throws if the assigned array's length
        /// differs from SizeConst, so Data must hold exactly 32 elements before marshaling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Data;
    }
    /// <summary>
    /// Packed layout: 4-byte DeviceId, 1-byte PortNumber, 1-byte OperatingMode and 2-byte
    /// DiscoveryUniverse, 8 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct DiscoveryPortSettings
    {
        /// <summary>
        /// A static field is not instance data, so it is not part of the marshaled layout. It is
        /// shared by every instance and stays 0 until something assigns it.
        /// </summary>
        public static uint MessageCode;
        public uint DeviceId;
        public byte PortNumber;
        public OperatingMode PortOperatingMode;
        public ushort DiscoveryUniverse;
    }
    /// <summary>
    /// Packed size is 50 bytes: 4+4+1, then four 8-byte longs (32), then 1+2+1+1+4. The static
    /// MessageCode adds nothing.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct DimmerStatus
    {
        public static uint MessageCode;
        public uint DeviceId;
        public uint ErrorFlags;
        public byte PowerStatus;
        /// <summary>
        /// These four fields are 64-bit signed, 8 bytes each, so reading or writing this struct
        /// against a 32-bit layout would shift every later field.
        /// </summary>
        public long Intensity;
        public long PwmLevel;
        public long PwmFrequency;
        public long NominalPwmFrequency;
        public byte Resolution;
        public ushort PrimaryCurve;
        /// <summary>
        /// OperatingMode has a Byte base type, so this field takes one byte in the packed layout.
        /// </summary>
        public OperatingMode FanMode;
        public byte FanTemperature;
        public uint AcVoltage;
    }
    /// <summary>
    /// Values run implicitly from 0: Undetermined 0, General 1, Resistive 2, Inductive 3, NoLoad 4.
    /// </summary>
    internal enum LoadType : ushort
    {
        Undetermined = 0x0000,
        General,
        Resistive,
        Inductive,
        NoLoad
    }
    internal enum LinkState : ushort
    {
        Unknown = 0x0000,
        Down,
        Up,
        Degraded,
        Error
    }
    internal interface ITypeProvider
    {
        System.Type GetProvidedType();
    }
    internal enum DeviceFunction : ushort
    {
        Dimmer = 0x0000,
        Relay,
        Contact,
        Thermal,
        Other
    }
    /// <summary>
    /// Packed size is 29 bytes: 4 (DeviceId), 1 (OperatingMode), 4, 2, 1, 1, 2, 2, then three
    /// 4-byte counters. The static MessageCode is excluded.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ModuleStatus
    {
        public static uint MessageCode;
        public uint DeviceId;
        public OperatingMode Function;
        public uint ErrorFlags;
        public ushort LoadCurrent;
        public byte CurrentRange;
        public byte ThermalState;
        public ushort Voltage;
        public ushort HottestTemperature;
        public uint LampAgeMinutes;
        public uint ContactEventCount;
        public uint ContactEventTotal;
    }
    /// <summary>
    /// With the default ANSI character set the 16-character string takes 16 bytes, giving a packed
    /// size of 4+16+4+2+2 = 28 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct DeviceInfo
    {
        public uint DeviceId;
        /// <summary>
        /// ByValTStr stores the string inline in a fixed 16-character buffer. The terminating null
        /// uses one slot, so at most 15 characters survive marshaling and longer strings are cut.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string StartupFileName;
        public byte ChannelProperty;
        public byte InterfaceType;
        public byte StatsMode;
        public byte StandbyMode;
        public ushort DiscoveryUniverse;
        public byte NetworkLink;
        public byte ControllerLink;
    }
    /// <summary>
    /// Packed size is 10 bytes: 4-byte Curve, two single bytes, then 4-byte FanFlags.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct FanStatus
    {
        public static uint MessageCode;
        public uint Curve;
        public byte FanMode;
        public byte FanOperation;
        public uint FanFlags;
    }
    /// <summary>
    /// Four 32-bit fields, 16 bytes packed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct RuntimeCounters
    {
        public uint DeviceId;
        public uint FullPowerDuration;
        public uint SliceId;
        public uint PulseCount;
    }
    internal interface IStateMachineHost
    {
        RPM StateMachine { get; }
        void Start();
    }
    internal interface IConfigurationSaver
    {
        void StartSaveConfiguration(bool forceFileUpload);
    }
    internal interface IENetDeviceManager
    {
        event EventHandler<Common.ValueEventArgs<ManagedENetDeviceEvent>> OnEvent;

        bool TryGetRemoteDevice(IRemoteDeviceTracker tracker, out IRemoteENetDevice remoteDevice);

        /// <summary>
        /// Because the device is passed by ref, the implementation may assign a different instance
        /// to the caller's variable, so callers should read the variable again after the call
        /// rather than keep an earlier copy.
        /// </summary>
        void RefreshRemoteDevice(ref IRemoteENetDevice remoteDevice);

        void AttachBusInterface(ILiveBusInterface busInterface, GIM settings);

        void ResetBusInterfaces();
    }
    /// <summary>
    /// TryMarkOffline reports through its bool whether the change was made, while MarkMissing
    /// returns nothing, so only the first lets a caller react to a refused change.
    /// </summary>
    internal interface IRemoteDeviceTracker
    {
        bool TryMarkOffline(IRemoteENetDevice remoteDevice);

        void MarkMissing(IRemoteENetDevice remoteDevice);
    }
    internal interface IRemoteMessage
    {
        IENet2Message ENet2Message { get; }
        void Send();
        void Complete();
    }
    internal interface IBusDeviceAssignment
    {
        /// <summary>
        /// Receives the handler and bus device collections in parallel forms: a plain list plus
        /// lookups keyed by live device and by system device. Callers keep the same objects in all
        /// three forms of each.
        /// </summary>
        void Initialize(List<HBM> handlers, Dictionary<ILiveDevice, HBM> handlersByLiveDevice, Dictionary<ISystemDevice, HBM> handlersBySystemDevice, List<IBusDevice> busDevices, Dictionary<ILiveDevice, IBusDevice> busDevicesByLiveDevice, Dictionary<ISystemDevice, IBusDevice> busDevicesBySystemDevice);
        /// <summary>
        /// Each Try method takes the same four lists in the same order, added, removed, changed and
        /// unassigned, and reports success through its return value.
        /// </summary>
        bool TryAddSystemDevice(ISystemDevice systemDevice, List<IBusDevice> addedDevices, List<IBusDevice> removedDevices, List<IBusDevice> changedDevices, List<IBusDevice> unassignedDevices);
        bool TryCreateSystemDevice(ILiveDevice liveDevice, ISystemDeviceType type, List<IBusDevice> addedDevices, List<IBusDevice> removedDevices, List<IBusDevice> changedDevices, List<IBusDevice> unassignedDevices, out ISystemDevice systemDevice);
        bool TryAssign(ILiveDevice liveDevice, ISystemDevice systemDevice, List<IBusDevice> addedDevices, List<IBusDevice> removedDevices, List<IBusDevice> changedDevices, List<IBusDevice> unassignedDevices);
        bool TryRemoveSystemDevice(ISystemDevice systemDevice, List<IBusDevice> addedDevices, List<IBusDevice> removedDevices, List<IBusDevice> changedDevices, List<IBusDevice> unassignedDevices);
        bool TryRemoveLiveDevice(ILiveDevice liveDevice, List<IBusDevice> addedDevices, List<IBusDevice> removedDevices, List<IBusDevice> changedDevices, List<IBusDevice> unassignedDevices);
        bool IsAddressAttribute(IAttributeAccessorBase attribute);
        /// <summary>
        /// Takes two more lists than the other Try methods, conflicting and resolved, after the
        /// usual four.
        /// </summary>
        bool TryChangeAddress(IAttributeAccessorBase attribute, List<IBusDevice> addedDevices, List<IBusDevice> removedDevices, List<IBusDevice> changedDevices, List<IBusDevice> unassignedDevices, List<IBusDevice> conflictingDevices, List<IBusDevice> resolvedDevices);
        bool CanAssign(IBusDevice busDevice, ISystemDevice systemDevice);
        bool TryGetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress);
        IAttributeAccessorBase GetAddressAttribute(ISystemDevice systemDevice);
        /// <summary>
        /// The nullable return gives callers three outcomes to handle, true, false and null,
        /// instead of two.
        /// </summary>
        bool? IsAddressValid(ISystemDevice systemDevice);
    }
    /// <summary>
    /// IComparable is declared over IManagedDevice rather than IBusDevice, so a bus device can be
    /// compared against any managed device.
    /// </summary>
    internal interface IBusDevice : IManagedDevice, IComparable<IManagedDevice>
    {
        ISystemDevice SystemDevice { get; set; }
        ILiveDevice LiveDevice { get; set; }
    }
    internal interface IRdmParameterReference
    {
        RdmModelElementId RdmModelElementId { get; }

        RdmParameterId RdmParameterId { get; }
    }
    /// <summary>
    /// The two named bounds enclose an inclusive span of 16 codes, 0x80 through 0x8F.
    /// </summary>
    internal enum ManufacturerRange : byte
    {
        First = 0x80,
        Last = 0x8F,
    }
    internal enum ProtocolVersion : UInt16
    {
        Version1 = 0x0001
    }
    /// <summary>
    /// Numbering starts at 1, so Port1 through Port8 are 1 through 8 and a zero value matches no
    /// named port.
    /// </summary>
    internal enum OutputPort : UInt16
    {
        Port1 = 0x0001,
        Port2,
        Port3,
        Port4,
        Port5,
        Port6,
        Port7,
        Port8
    }
    /// <summary>
    /// Field for field, including the 16-character inline string, this matches DeviceInfo, so both
    /// marshal to the same 28-byte packed layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct DeviceInfoReply
    {
        public uint DeviceId;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string StartupFileName;

        public byte ChannelProperty;
        public byte InterfaceType;
        public byte StatsMode;
        public byte StandbyMode;
        public ushort DiscoveryUniverse;
        public byte NetworkLink;
        public byte ControllerLink;
    }
    /// <summary>
    /// Values fall in groups by their explicit starts. Identify, Reset and Reboot are 1 to 3. Get
    /// and Set are 0x10 and 0x11. Notify through NotifyEnd are 0x1000 to 0x1003. UploadStart
    /// through DownloadEnd are 0x200 to 0x205.
    /// </summary>
    internal enum CommandCode : uint
    {
        Identify = 0x0001,
        Reset,
        Reboot,
        Get = 0x0010,
        Set = 0x0011,
        Notify = 0x1000,
        NotifyAck,
        NotifyError,
        NotifyEnd,
        UploadStart = 0x0200,
        UploadData,
        UploadEnd,
        DownloadStart,
        DownloadData,
        DownloadEnd
    }
    /// <summary>
    /// Explicit starts split codes into bands, with implicit values counting up inside each.
    /// InvalidParameter is 20 through InvalidVersion at 29, StorageError is 60 through
    /// StorageCorrupt at 63, and TransferError is 81 through TransferUnknown at 89.
    /// </summary>
    internal enum ResultCode : ushort
    {
        Ok = 0x0000,
        Failed,
        Busy,
        Timeout,
        Unsupported = 10,
        InvalidParameter = 20,
        InvalidLength,
        InvalidRange,
        InvalidState,
        InvalidAddress,
        InvalidChecksum,
        InvalidFormat,
        InvalidHandle,
        InvalidData,
        InvalidVersion,
        StorageError = 60,
        StorageFull,
        StorageLocked,
        StorageCorrupt,
        TransferError = 81,
        TransferAborted,
        TransferTimeout,
        TransferRejected,
        TransferIncomplete,
        TransferMismatch,
        TransferBusy,
        TransferDenied,
        TransferUnknown
    }
    internal enum TransferDirection : UInt16
    {
        None = 0x0000,
        Upload,
        Download
    }
    /// <summary>
    /// Each response value is its request value plus one, for example Get 0x20 and GetResponse
    /// 0x21.
    /// </summary>
    internal enum RdmCommandClass : byte
    {
        Timeout = 0x0,
        Discovery = 0x10,
        DiscoveryResponse = 0x11,
        Get = 0x20,
        GetResponse = 0x21,
        Set = 0x30,
        SetResponse = 0x31
    }
    internal enum StatusMessageKind : ushort
    {
        None = 0x0000,
        Status,
        Extended = 0x0100
    }
    internal enum InterfaceType : ushort
    {
        Undetermined = 0x0000,
        General,
        Resistive,
        GeneralInductive,
        TungstenGeneral,
        TungstenResistive,
        Magnetic,
        Electronic,
        HighIntensityDischarge,
        CompactFluorescent
    }
    internal enum ResponseLevel : byte
    {
        None = 0,
        Low = 1,
        Medium = 2,
        High = 3
    }
    internal enum SensorType : UInt16
    {
        None = 0x0000,
        Temperature,
        Voltage,
        Current,
        Power,
        Fan,
        Humidity,
        Other
    }
    internal enum MessageIdPart : UInt16
    {
        Full = 0x0000,
        High,
        Low
    }
    internal enum ResponseMode : byte
    {
        None = 0x00,
        Single,
        Repeated,
        Broadcast
    }
    /// <summary>
    /// Each named value is a distinct bit, so they combine. For example, Queued | Acknowledge is
    /// 0x3.
    /// </summary>
    [Flags]
    internal enum ControlFlags : byte
    {
        None = 0x0,
        Queued = 0x1,
        Acknowledge = 0x2,
        Error = 0x4
    }
    internal enum OpaqueMode : int
    {
        Off = 0, On
    }
    internal enum FirmwareState : UInt16
    {
        Unknown = 0x0000,
        Current,
        Outdated,
        Updating,
        Failed
    }
    internal enum AckMode : int
    {
        None = 0, Ack, AckTimer, Nack
    }
    internal enum PowerState : UInt32
    {
        Off = 0,
        On,
        Standby,
        Fault
    }
    internal enum RdmRequestState : ushort
    {
        Idle = 0x0000,
        Pending,
        Completed,
        Failed
    }
    internal enum ReservedCode : byte
    {
        None = 0x0
    }
    internal enum PollMode : byte
    {
        None = 0x0,
        Single,
        Continuous
    }
    /// <summary>
    /// Every ResponseXXXX value equals its RequestXXXX value plus 0x1000, which is the same bit as
    /// OneTimeCommand. For example, 0x0201 | 0x1000 = 0x1201. Request0104, 0203, 0204, 0206, 0304
    /// and 0305 have no paired response.
    /// </summary>
    [Flags]
    internal enum CommandId : ushort
    {
        Request0100 = 0x0100,
        Response0100 = 0x1100,
        Request0101 = 0x0101,
        Response0101 = 0x1101,
        Request0102 = 0x0102,
        Response0102 = 0x1102,
        Request0103 = 0x0103,
        Response0103 = 0x1103,
        Request0104 = 0x0104,
        Request0200 = 0x0200,
        Response0200 = 0x1200,
        Request0201 = 0x0201,
        Response0201 = 0x1201,
        Request0202 = 0x0202,
        Response0202 = 0x1202,
        Request0203 = 0x0203,
        Request0204 = 0x0204,
        Request0205 = 0x0205,
        Response0205 = 0x1205,
        Request0206 = 0x0206,
        Request0300 = 0x0300,
        Response0300 = 0x1300,
        Request0301 = 0x0301,
        Response0301 = 0x1301,
        Request0302 = 0x0302,
        Response0302 = 0x1302,
        Request0303 = 0x0303,
        Response0303 = 0x1303,
        Request0304 = 0x0304,
        Request0305 = 0x0305,
        OneTimeCommand = 0x1000
    }
    /// <summary>
    /// Ack and Nack sit at 0xAA and 0xAB, well apart from the small frame kinds 0 through 3.
    /// </summary>
    internal enum FrameType : Byte
    {
        Data = 0,
        Rdm = 1,
        Discovery = 2,
        Status = 3,
        Ack = 0xAA,
        Nack = 0xAB
    }
    internal enum OperatingMode : Byte
    {
        Off = 0,
        On,
        Auto
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ValueTriple
    {
        public uint First;

        public uint Second;

        public uint Third;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct DiscoveryPointer
    {
        public uint DeviceId;

        public uint UniversePointer;
    }
    internal enum LinkMode : UInt32
    {
        Auto = 0x0,
        Manual
    }
    internal enum EnableState : Byte
    {
        Disabled = 0,
        Enabled
    }
    /// <summary>
    /// Numbering starts at 1 (Low 1 through Critical 4), so a default, zero-initialized Priority
    /// matches no named member.
    /// </summary>
    internal enum Priority : UInt32
    {
        Low = 0x1,
        Normal,
        High,
        Critical
    }
    internal enum QueueState : Byte
    {
        Empty = 0,
        Pending,
        Full,
        Overflow
    }
    internal enum UsageFlag : Byte
    {
        Normal = 0,
        Override
    }
    /// <summary>
    /// Packed size is 65 bytes: two 8-byte fields (16), two code/value pairs of 2+4 (12), five
    /// 4-byte counters (20), a 16-byte inline label and a final flags byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LampRecord
    {
        public UInt64 DeviceId;
        public UInt64 Timestamp;
        public UInt16 FirstCode;
        public UInt32 FirstValue;
        public UInt16 SecondCode;
        public UInt32 SecondValue;
        public UInt32 LampHours;
        public UInt32 HotRestrikes;
        public UInt32 ShiftedHours;
        public UInt32 HoursSinceStartup;
        public UInt32 LastRunDuration;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Label;
        public byte Flags;
    }
    /// <summary>
    /// Packed size is 52 bytes: an 8-byte header of one ushort and six bytes, then three 4-byte
    /// arrays and a 32-byte payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct RdmResponseData
    {
        public ushort ResponseType;
        public byte MessageCount;

        public byte SubDevice;

        public byte CommandClass;

        public byte ParameterIdHigh;

        public byte ParameterIdLow;

        public byte DataLength;
        /// <summary>
        /// Each ByValArray is stored inline at its SizeConst length. Assign arrays of exactly 4, 4,
        /// 4 and 32 elements before marshaling, or the marshaler throws.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] FirstData;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] SecondData;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] ThirdData;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Payload;
    }
    internal enum CurveType : UInt16
    {
        Linear = 0x0000,
        Square,
        InverseSquare,
        SCurve,
        Fluorescent,
        Custom,
    }
    /// <summary>
    /// Unlike the other structs, no StructLayout is given, so default packing applies. The fields
    /// are 2+2+4 bytes, which leaves no gap either way, 8 bytes in all.
    /// </summary>
    internal struct EndNodeInfo
    {
        public ushort EndNodeCount;
        public ushort Stepping;

        public uint Options;
    }
    internal enum DataType : Byte
    {
        None = 0,
        Byte = 1,
        Word = 2,
        DoubleWord = 3,
        String = 4
    }
    internal enum SensorState : UInt16
    {
        Unknown = 0x0000,
        Normal,
        Warning,
        Critical,
        Failed
    }
    internal enum PersonalitySlot : UInt16
    {
        Default = 0x0000,
        Slot1,
        Slot2,
        Slot3,
        Slot4
    }
    internal enum LampState : UInt16
    {
        Off = 0x0000,
        On,
        Strike,
        Standby,
        NotPresent
    }
    internal enum QueueMessageType : UInt16
    {
        None = 0x0000,
        Status,
        Warning,
        Error,
        Advisory,
        Other
    }
    internal enum OperationResult : Int32
    {
        Success = 0x0,
        Failed,
        Timeout,
        Cancelled
    }
    /// <summary>
    /// Distinct bits, so Address | Label is 0x3 and marks both.
    /// </summary>
    [Flags]
    internal enum UpdateFlags : ushort
    {
        None = 0x0,
        Address = 0x1,
        Label = 0x2
    }
    internal interface IBusDeviceManagement
    {
        bool IsMuted { get; }

        event EventHandler<bool> IsMutedChanged;

        event EventHandler<ContractEventArgs.ListChangedEventArgs<IBusDevice>> BusDevicesAdded;

        event EventHandler<ContractEventArgs.ListChangedEventArgs<IBusDevice>> BusDevicesRemoved;

        event EventHandler<Common.ValueEventArgs<ICollection<ISystemDevice>>> SystemDevicesAdded;

        event EventHandler<Common.ValueEventArgs<ICollection<ISystemDevice>>> SystemDevicesRemoved;

        int EndpointDevicesCount { get; }

        /// <summary>
        /// The add and remove methods take whole collections, matching the collection payloads of
        /// SystemDevicesAdded and SystemDevicesRemoved.
        /// </summary>
        void AddSystemDevices(ICollection<ISystemDevice> systemDevices);
        void Assign(ILiveDevice liveDevice, ISystemDevice systemDevice);
        void RemoveSystemDevices(ICollection<ISystemDevice> systemDevices);
        void OnAttributeChanging(IAttributeAccessorBase attribute);
        void OnAttributeChanged(IAttributeAccessorBase attribute);
        void SetAssignment(IBusDeviceAssignment assignment);

        IBusDevice GetBusDevice(ISystemDevice systemDevice);
        IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice);

        /// <summary>
        /// Returns whether an empty address was produced. The address itself comes back untyped
        /// through the out parameter.
        /// </summary>
        bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress);

        HBM[] GetDeviceHandlers();

        IBusDevice[] GetBusDevices();

        IBusDevice FindBusDevice(ILiveDevice liveDevice);

        IBusDevice GetOrCreateBusDevice(ILiveDevice liveDevice);

        IBusDevice FindMatchingBusDevice(IBusDevice busDevice);

        IBusDevice FindBusDeviceForInterface(ILiveBusInterface busInterface);

        HBM GetDeviceHandler(ILiveDevice liveDevice);

        bool TryAssignSystemDevice(IBusDevice busDevice, ISystemDevice systemDevice);

        void RemoveBusDevice(IBusDevice busDevice);

        void RemoveSystemDevice(IBusDevice busDevice, Guid systemDeviceId);

        /// <summary> Sets the live state of this bus interface to the specified value. </summary>
        void SetMuted(bool mute);

        void AddLiveDevice(ILiveDevice liveDevice, ISystemDeviceType type);

        void RemoveLiveDevice(ILiveDevice liveDevice);

        ILiveENet2InterfaceSympholight[] GetSympholightInstances();
    }
}
