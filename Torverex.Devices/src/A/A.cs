/*
 * Declares internal protocol and device-management types: numeric code enums, packed structs with
 * a fixed byte layout for marshalling, and interfaces for device binding, matching, remote ENet
 * device access, message transactions and configuration saving. The packed structs use Pack = 1,
 * so fields follow each other with no alignment padding. Four of them (ShortHeader, TimingRecord,
 * FrameHeader and ShortFrameHeader) hold their marshalled size in a static Size field, which
 * Marshal.SizeOf fills once before the field is first read. The matching strategy receives the
 * binding lists and lookup dictionaries through Initialize. Each of its Process methods then
 * reports its decisions by appending to lists that the caller supplies.
 */
namespace A {
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    internal enum OperationKind : ushort {
        Operation0 = 0,
        Operation1 = 1,
        Operation2 = 2,
        Operation3 = 3,
        Operation4 = 4,
    }

    internal enum ReplyKind : ushort {
        Reply0 = 0,
        Reply1 = 1,
        Reply2 = 2,
    }

    /// <summary>
    /// Bit 0x1000 marks the extended form of a base code. For example, Code0201Extended is 0x0201 |
    /// 0x1000 = 0x1201, and clearing that bit gives back 0x0201. Code0104, Code0203, Code0204,
    /// Code0206, Code0304 and Code0305 have no extended member. The base codes are not single bits,
    /// so OR-ing two of them can produce another code: 0x0101 | 0x0102 = 0x0103, which is Code0103.
    /// </summary>
    [Flags]
    internal enum ParameterCode : ushort {
        Code0100 = 0x0100,
        Code0100Extended = (Code0100 | 0x1000),
        Code0101 = 0x0101,
        Code0101Extended = (Code0101 | 0x1000),
        Code0102 = 0x0102,
        Code0102Extended = (Code0102 | 0x1000),
        Code0103 = 0x0103,
        Code0103Extended = (Code0103 | 0x1000),
        Code0104 = 0x0104,
        Code0200 = 0x0200,
        Code0200Extended = (Code0200 | 0x1000),
        Code0201 = 0x0201,
        Code0201Extended = (Code0201 | 0x1000),
        Code0202 = 0x0202,
        Code0202Extended = (Code0202 | 0x1000),
        Code0203 = 0x0203,
        Code0204 = 0x0204,
        Code0205 = 0x0205,
        Code0205Extended = (Code0205 | 0x1000),
        Code0206 = 0x0206,
        Code0300 = 0x300,
        Code0300Extended = (Code0300 | 0x1000),
        Code0301 = 0x0301,
        Code0301Extended = (Code0301 | 0x1000),
        Code0302 = 0x0302,
        Code0302Extended = (Code0302 | 0x1000),
        Code0303 = 0x0303,
        Code0303Extended = (Code0303 | 0x1000),
        Code0304 = 0x0304,
        Code0305 = 0x0305,
        /// <summary>
        /// On its own, Extended is 0x1000, which lies above every base code (the highest is
        /// 0x0305). A test of (code &amp; Extended) != 0 therefore separates the two forms without
        /// touching the base bits.
        /// </summary>
        Extended = 0x1000,
    }

    /// <summary>
    /// Binds one configured system device to one live device. Because it is also
    /// IComparable&lt;IManagedDevice&gt;, a binding can be ordered against any managed device, not
    /// only against other bindings.
    /// </summary>
    internal interface IManagedDeviceBinding : Torverex.Devices.Contracts.Internal.DeviceManagement.IManagedDevice, System.IComparable<Torverex.Devices.Contracts.Internal.DeviceManagement.IManagedDevice> {
        /// <summary>
        /// The configured side of the binding. It has a setter, so the binding can point to a
        /// different system device without being replaced.
        /// </summary>
        Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice SystemDevice {
            get;
            set;
        }
        /// <summary>
        /// The live side of the binding, also settable independently of SystemDevice.
        /// </summary>
        Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice LiveDevice {
            get;
            set;
        }
    }

    internal enum ChannelState : byte {
        State0 = 0,
        State1 = 1,
        State2 = 2,
        State3 = 3,
    }

    /// <summary>
    /// Packs to 10 bytes: Header at offset 0, Code at 4, SubCode at 5 and Value at 6. Without Pack
    /// = 1, natural alignment would place Value at offset 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ShortHeader {
        /// <summary>
        /// This field is static, so it is not part of the marshalled layout; for this struct it
        /// evaluates to 10.
        /// </summary>
        public static uint Size = (uint)Marshal.SizeOf(typeof(ShortHeader));
        public uint Header;
        public byte Code;
        public byte SubCode;
        public uint Value;
    }

    /// <summary>
    /// Each response code is its request code plus one: Discovery 0x10 gives DiscoveryResponse
    /// 0x11, Get 0x20 gives 0x21, and Set 0x30 gives 0x31. Timeout uses 0x00, outside these pairs.
    /// </summary>
    internal enum DiscoveryMessageType : byte {
        Timeout = 0x00,
        Discovery = 0x10,
        DiscoveryResponse = 0x11,
        Get = 0x20,
        GetResponse = 0x21,
        Set = 0x30,
        SetResponse = 0x31,
    }

    internal enum RequestKind : ushort {
        Request0 = 0x0000,
        Request1 = 0x0001,
        Request2 = 0x0002,
        Request3 = 0x0003,
        Request4 = 0x0004,
    }

    /// <summary>
    /// Pairs an RDM parameter id with a run-time model element id; both are read-only through this
    /// interface.
    /// </summary>
    internal interface IRdmParameterElement {
        Torverex.Devices.Rdm.Enum.RdmParameterId RdmParameterId {
            get;
        }
        Torverex.Devices.Rdm.Model.RunTimeModel.RdmModelElementId RdmModelElementId {
            get;
        }
    }

    internal enum ResponseKind : ushort {
        Response0 = 0,
        Response1 = 1,
        Response2 = 2,
        Response3 = 3,
        Response4 = 4,
        Response5 = 5,
    }

    internal enum ConnectionPhase : int {
        Phase0 = 0,
        Phase1 = 1,
        Phase2 = 2,
        Phase3 = 3,
    }

    /// <summary>
    /// Packs to 65 bytes. FirstId is at 0, SecondId at 8, PortA at 16, AddressA at 18, PortB at 22,
    /// AddressB at 24, Counter1 to Counter5 run from 28 to 47, Name is at 48 and State at 64.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct DeviceStatusRecord {
        public ulong FirstId;
        public ulong SecondId;
        public ushort PortA;
        public uint AddressA;
        public ushort PortB;
        public uint AddressB;
        public uint Counter1;
        public uint Counter2;
        public uint Counter3;
        public uint Counter4;
        public uint Counter5;
        /// <summary>
        /// ByValTStr stores Name inline in a fixed 16-character buffer, which is 16 bytes under the
        /// default ANSI character set. The record therefore keeps the same size whatever the
        /// string's length. The terminator takes one of those slots.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Name;
        public byte State;
    }

    internal enum MessageSubtype : ushort {
        Subtype1 = 0x0001,
        Subtype2 = 0x0002,
        Subtype3 = 0x0003,
        Subtype4 = 0x0004,
        Subtype5 = 0x0005,
        Subtype6 = 0x0006,
        Subtype7 = 0x0007,
        Subtype8 = 0x0008,
    }

    internal enum TransferMode : byte {
        Mode0 = 0,
        Mode1 = 1,
        Mode2 = 2,
        Mode3 = 3,
    }

    internal enum ResultCode : uint {
        Result0 = 0,
        Result1 = 1,
        Result2 = 2,
        Result3 = 3,
    }

    internal enum SessionState : ushort {
        State0 = 0,
        State1 = 1,
        State2 = 2,
        State3 = 3,
        State4 = 4,
    }

    internal enum PortMode : byte {
        Mode0 = 0,
        Mode1 = 1,
        Mode2 = 2,
    }

    /// <summary>
    /// Three callbacks that each take a KLY item; the interface itself imposes no order on their
    /// calls.
    /// </summary>
    internal interface IItemHandler {
        void Register(KLY item);
        void Unregister(KLY item);
        void Refresh(KLY item);
    }

    internal enum OutputMode : byte {
        Mode0 = 0,
        Mode1 = 1,
        Mode2 = 2,
        Mode3 = 3,
    }

    /// <summary>
    /// Fields before Info take 44 bytes: Id 0, Sequence 4, Mode 8, Timestamp1 to Timestamp4 at 9,
    /// 17, 25 and 33, Rate 41, Port 42. Info therefore starts at offset 44, and the total size
    /// depends on how FWY marshals.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TimingRecord {
        /// <summary>
        /// Includes the marshalled size of the embedded FWY, so any layout change to FWY changes
        /// this value.
        /// </summary>
        public static uint Size = (uint)Marshal.SizeOf(typeof(TimingRecord));
        public uint Id;
        public uint Sequence;
        public byte Mode;
        public long Timestamp1;
        public long Timestamp2;
        public long Timestamp3;
        public long Timestamp4;
        public byte Rate;
        public ushort Port;
        public FWY Info;
        public byte Flags;
        public uint Checksum;
    }

    internal enum ProcessStep : ushort {
        Step0 = 0,
        Step1 = 1,
        Step2 = 2,
        Step3 = 3,
        Step4 = 4,
    }

    /// <summary>
    /// Marks an inclusive byte range from 0x80 to 0x8F (0x80 + 15), which covers 16 values.
    /// </summary>
    internal enum ReservedRange : byte {
        Start = 0x80,
        End = 0x80 + 15,
    }

    /// <summary>
    /// A strategy for matching system devices to live devices. It is seeded once through Initialize
    /// and then called per event. Every Process method, TryCreateSystemDevice and ProcessAssignment
    /// return a bool and write their results into caller-supplied add, remove, update and replace
    /// lists.
    /// </summary>
    internal interface IDeviceMatchingStrategy {
        /// <summary>
        /// Receives the WZD bindings and the IManagedDeviceBinding objects, each as a list plus
        /// lookups by live device and by system device. These are references to the caller's
        /// collections, so changes made through either side are visible to the other.
        /// </summary>
        void Initialize(List<WZD> bindings, Dictionary<Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice, WZD> bindingsByLiveDevice, Dictionary<Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice, WZD> bindingsBySystemDevice, List<IManagedDeviceBinding> managedDevices, Dictionary<Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice, IManagedDeviceBinding> managedDevicesByLiveDevice, Dictionary<Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice, IManagedDeviceBinding> managedDevicesBySystemDevice);
        /// <summary>
        /// The caller supplies the four lists, and the method can append the bindings to add,
        /// remove, update or replace. The same shape repeats in the methods that follow.
        /// </summary>
        bool ProcessSystemDevice(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice, List<IManagedDeviceBinding> devicesToAdd, List<IManagedDeviceBinding> devicesToRemove, List<IManagedDeviceBinding> devicesToUpdate, List<IManagedDeviceBinding> devicesToReplace);
        /// <summary>
        /// A Try-style method: the language requires systemDevice to be assigned on every return
        /// path, including when the method returns false.
        /// </summary>
        bool TryCreateSystemDevice(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice liveDevice, Torverex.Devices.Contracts.Internal.Configuration.Types.ISystemDeviceType systemDeviceType, List<IManagedDeviceBinding> devicesToAdd, List<IManagedDeviceBinding> devicesToRemove, List<IManagedDeviceBinding> devicesToUpdate, List<IManagedDeviceBinding> devicesToReplace, out Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice);
        bool ProcessAssignment(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice liveDevice, Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice, List<IManagedDeviceBinding> devicesToAdd, List<IManagedDeviceBinding> devicesToRemove, List<IManagedDeviceBinding> devicesToUpdate, List<IManagedDeviceBinding> devicesToReplace);
        bool ProcessSystemDeviceRemoval(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice, List<IManagedDeviceBinding> devicesToAdd, List<IManagedDeviceBinding> devicesToRemove, List<IManagedDeviceBinding> devicesToUpdate, List<IManagedDeviceBinding> devicesToReplace);
        bool ProcessLiveDevice(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice liveDevice, List<IManagedDeviceBinding> devicesToAdd, List<IManagedDeviceBinding> devicesToRemove, List<IManagedDeviceBinding> devicesToUpdate, List<IManagedDeviceBinding> devicesToReplace);
        /// <summary>
        /// A yes-or-no test on an attribute accessor, kept apart from ProcessAttributeChange, which
        /// takes the same accessor type.
        /// </summary>
        bool IsRelevantAttribute(Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase accessor);
        /// <summary>
        /// Unlike the other Process methods, this one also takes attach and detach lists, for six
        /// output lists in total.
        /// </summary>
        bool ProcessAttributeChange(Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase accessor, List<IManagedDeviceBinding> devicesToAdd, List<IManagedDeviceBinding> devicesToRemove, List<IManagedDeviceBinding> devicesToUpdate, List<IManagedDeviceBinding> devicesToReplace, List<IManagedDeviceBinding> devicesToAttach, List<IManagedDeviceBinding> devicesToDetach);
        bool CanAssign(IManagedDeviceBinding binding, Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice);
        /// <summary>
        /// The key is typed object, so any type can serve as a key. Two keys must be compared with
        /// Equals, because == on object operands compares references, and boxed values are never
        /// reference-equal.
        /// </summary>
        bool TryGetMatchKey(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice, out object key);
        Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase GetMatchAttribute(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice);
        /// <summary>
        /// Returns a nullable bool, so null is a third possible result besides true and false, and
        /// callers must handle it.
        /// </summary>
        bool? IsMatchable(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice);
    }

    /// <summary>
    /// The values have gaps: 0 to 3, then 10, 20 to 29, 60 to 63 and 81 to 89. Casting an unlisted
    /// number such as 5 yields a value with no name.
    /// </summary>
    internal enum StatusCode : ushort {
        Status0 = 0,
        Status1 = 1,
        Status2 = 2,
        Status3 = 3,
        Status10 = 10,
        Status20 = 20,
        Status21 = 21,
        Status22 = 22,
        Status23 = 23,
        Status24 = 24,
        Status25 = 25,
        Status26 = 26,
        Status27 = 27,
        Status28 = 28,
        Status29 = 29,
        Status60 = 60,
        Status61 = 61,
        Status62 = 62,
        Status63 = 63,
        Status81 = 81,
        Status82 = 82,
        Status83 = 83,
        Status84 = 84,
        Status85 = 85,
        Status86 = 86,
        Status87 = 87,
        Status88 = 88,
        Status89 = 89,
    }

    /// <summary>
    /// Packs to 28 bytes. Id is at 0, Name at 4 to 19, then Type, Major, Minor and Patch at 20 to
    /// 23, Build at 24, Status at 26 and Mode at 27.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NodeInfoRecord {
        public uint Id;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Name;
        public byte Type;
        public byte Major;
        public byte Minor;
        public byte Patch;
        public ushort Build;
        public byte Status;
        public byte Mode;
    }

    /// <summary>
    /// The values fall in three bands: 1 to 17, 4096 to 4099 (0x1000 to 0x1003) and 512 to 517
    /// (0x200 to 0x205). Declaration order does not follow numeric order.
    /// </summary>
    internal enum MessageId : uint {
        Message1 = 1,
        Message2 = 2,
        Message3 = 3,
        Message16 = 16,
        Message17 = 17,
        Message4096 = 4096,
        Message4097 = 4097,
        Message4098 = 4098,
        Message4099 = 4099,
        Message512 = 512,
        Message513 = 513,
        Message514 = 514,
        Message515 = 515,
        Message516 = 516,
        Message517 = 517,
    }

    /// <summary>
    /// None is 0, and First and Second are single bits, so First | Second = 3.
    /// </summary>
    [Flags]
    internal enum RequestFlags : ushort {
        None = 0x00000,
        First = 0x00001,
        Second = 0x00002,
    }

    /// <summary>
    /// This struct has no StructLayout attribute and falls back to C#'s default sequential layout.
    /// Its 2-, 2- and 4-byte fields align naturally to 8 bytes with no padding.
    /// </summary>
    internal struct ValuePair {
        public ushort First;
        public ushort Second;
        public uint Value;
    }

    internal enum OptionKind : byte {
        Option0 = 0,
        Option1 = 1,
    }

    /// <summary>
    /// Wraps one ENet2 message, which is read-only here, together with Start and Stop calls.
    /// </summary>
    internal interface IENet2MessageTransaction {
        Torverex.Devices.Contracts.Internal.Enet.Protocol.IENet2Message ENet2Message {
            get;
        }
        void Start();
        void Stop();
    }

    internal enum LinkState : byte {
        State0 = 0,
        State1 = 1,
        State2 = 2,
        State3 = 3,
    }

    internal enum TransferState : ushort {
        State0 = 0,
        State1 = 1,
        State2 = 2,
        State3 = 3,
        State4 = 4,
    }

    internal enum TaskState : ushort {
        State0 = 0,
        State1 = 1,
        State2 = 2,
        State3 = 3,
        State4 = 4,
        State5 = 5,
    }

    internal enum FeatureId : uint {
        Feature1 = 0x00000001,
        Feature2 = 0x00000002,
        Feature3 = 0x00000003,
        Feature4 = 0x00000004,
    }

    internal enum SwitchMode : byte {
        Mode0 = 0,
        Mode1 = 1,
    }

    internal enum AckKind : ushort {
        Ack0 = 0,
        Ack1 = 1,
        Ack2 = 2,
    }

    internal enum ServiceId : ushort {
        Service1 = 0x0001,
    }

    internal interface IConfigurationSaver {
        void StartSaveConfiguration(bool forceFileUpload);
    }

    /// <summary>
    /// Data is marshalled as 32 bytes inline right after the one-byte Length, for 33 bytes in all.
    /// The layout does not tie Length to the array.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct KeyBlock {
        public byte Length;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Data;
    }

    internal enum EnableState : uint {
        State0 = 0,
        State1 = 1,
    }

    internal enum LevelKind : byte {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
    }

    /// <summary>
    /// Has the same fields, types and order as NodeInfoRecord, so both marshal to identical 28-byte
    /// layouts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NodeDescriptor {
        public uint Id;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Name;
        public byte Type;
        public byte Major;
        public byte Minor;
        public byte Patch;
        public ushort Build;
        public byte Status;
        public byte Mode;
    }

    internal enum SelectionKind : int {
        Selection0 = 0,
        Selection1 = 1,
    }

    internal enum UpdateState : ushort {
        State0 = 0,
        State1 = 1,
        State2 = 2,
        State3 = 3,
        State4 = 4,
    }

    /// <summary>
    /// Info starts at offset 4. The fields after it take 24 bytes, so the total size is 28 plus the
    /// marshalled size of FWY.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct FrameHeader {
        public static uint Size = (uint)Marshal.SizeOf(typeof(FrameHeader));
        public uint Id;
        public FWY Info;
        public uint Sequence;
        public ushort Port;
        public byte Type;
        public byte Flags;
        public ushort Offset;
        public ushort Length;
        public uint Value1;
        public uint Value2;
        public uint Value3;
    }

    internal enum DataKind : ushort {
        Data0 = 0,
        Data1 = 1,
        Data2 = 2,
        Data3 = 3,
        Data4 = 4,
    }

    internal enum EventKind : ushort {
        Event0 = 0,
        Event1 = 1,
        Event2 = 2,
        Event3 = 3,
        Event4 = 4,
    }

    /// <summary>
    /// Packs to 16 bytes, four uints at offsets 0, 4, 8 and 12. It has no static Size field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct CounterBlock {
        public uint Value1;
        public uint Value2;
        public uint Value3;
        public uint Value4;
    }

    /// <summary>
    /// Hands out remote ENet devices by CZD key and takes them back through ReleaseRemoteDevice. It
    /// reports changes through OnEvent and manages the bus interfaces that devices are reached
    /// over.
    /// </summary>
    internal interface IRemoteENetDeviceManager {
        event EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.Enums.ManagedENetDeviceEvent>> OnEvent;
        /// <summary>
        /// A Try-style lookup: remoteDevice must be assigned even when the method returns false.
        /// </summary>
        bool TryGetRemoteDevice(CZD key, out Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice remoteDevice);
        /// <summary>
        /// remoteDevice is passed by ref, so the implementation can reset the caller's own
        /// variable, not just a copy of the reference.
        /// </summary>
        void ReleaseRemoteDevice(ref Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice remoteDevice);
        /// <summary>
        /// Takes a live bus interface together with a PPY settings object. ResetBusInterfaces takes
        /// no arguments.
        /// </summary>
        void AssignBusInterface(Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveBusInterface busInterface, PPY settings);
        void ResetBusInterfaces();
    }

    internal enum PriorityLevel : int {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
    }

    internal enum CommandKind : ushort {
        Command0 = 0,
        Command1 = 1,
        Command2 = 2,
        Command3 = 3,
        Command4 = 4,
        Command5 = 5,
        Command6 = 6,
        Command7 = 7,
    }

    /// <summary>
    /// Id is at 0, Type at 4 and Info at 5. Length follows FWY, so the total size is 7 plus the
    /// marshalled size of FWY.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ShortFrameHeader {
        public static uint Size = (uint)Marshal.SizeOf(typeof(ShortFrameHeader));
        public uint Id;
        public byte Type;
        public FWY Info;
        public ushort Length;
    }
}
