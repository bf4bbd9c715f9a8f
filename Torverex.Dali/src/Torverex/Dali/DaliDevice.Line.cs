namespace Torverex.Dali
{
    using System;
    using System.Collections.Generic;
    using Torverex.Dali.Engine;

    using static Torverex.Dali.DaliMethods;

    /// <summary>
    /// A device on a DALI line as the line engine knows it: its address, device types, memory banks
    /// and the variables of IEC 62386-102. In wiring matrix (simulator) mode the same object stands
    /// for the device itself and answers the forward frames (see <see cref="InterpretForwardFrame"/>).
    /// </summary>
    internal partial class DaliDevice
    {
        #region Constants

        /// <summary>
        /// Period of the on/off blinking while a device or the line is identified.
        /// </summary>
        public const int IdentificationBlinkPeriodMs = 1000;

        /// <summary>
        /// Short address value of a device that has none (MASK).
        /// </summary>
        public const byte NoShortAddress = 0xFF;

        #endregion

        #region Fields

        private readonly List<DaliRealBallastDeviceType> _deviceTypes = new List<DaliRealBallastDeviceType>();
        private readonly SortedDictionary<byte, byte[]> _memoryBanks = new SortedDictionary<byte, byte[]>();
        private byte _shortAddress = NoShortAddress;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a device found on (or simulated for) the line <paramref name="lineId"/>.
        /// </summary>
        public DaliDevice(DaliProtocolType protocolType, byte shortAddress, uint randomAddress, Guid lineId, DaliDeviceState state,
            bool isCollisionDetected, bool isSimulatorDevice, DaliDeviceType deviceType)
            : this()
        {
            ProtocolType = protocolType;
            _shortAddress = shortAddress < 64 ? shortAddress : NoShortAddress;
            RandomAddress = randomAddress & 0xFFFFFF;
            LineId = lineId;
            OperationCurrentState = state;
            IsCollisionDetected = isCollisionDetected;
            IsSimulatorDevice = isSimulatorDevice;
            DeviceType = deviceType;

            ActualLevel = CreateByteProperty(DaliDevicePropertyIds.PropIdActualLevel, 0);
            MaxLevel = CreateByteProperty(DaliDevicePropertyIds.PropIdMaxLevel, 254);
            MinLevel = CreateByteProperty(DaliDevicePropertyIds.PropIdMinLevel, 1);
            PowerOnLevel = CreateByteProperty(DaliDevicePropertyIds.PropIdPowerOnLevel, 254);
            SystemFailureLevel = CreateByteProperty(DaliDevicePropertyIds.PropIdSystemFailureLevel, 254);
            PropObjVersionNo = CreateByteProperty(DaliDevicePropertyIds.PropIdVersionNo, 8);
            PropObjMemberOfGroups = new UInt32TypedDaliInstanceProperty(Properties, DaliDevicePropertyIds.PropIdMemberOfGroups,
                DaliInstanceProperty.DaliInstancePropertyValueSource.Default, DaliMethodIds.None, DaliMethodIds.None, 0, 0, 0xFFFF,
                DaliInstanceProperty.DaliInstancePropertyValueReportingFrequencyType.OnChange, 0, false);
        }

        #endregion

        #region Properties

        public DaliProtocolType ProtocolType { get; }

        /// <summary>
        /// Short address 0..63, or <see cref="NoShortAddress"/>.
        /// </summary>
        public byte ShortAddress
        {
            get => _shortAddress;
            set => _shortAddress = value < 64 ? value : NoShortAddress;
        }

        public bool HasShortAddress => _shortAddress < 64;

        /// <summary>
        /// 24-bit random address.
        /// </summary>
        public uint RandomAddress { get; set; }

        public Guid LineId { get; }

        public Guid DeviceId { get; set; }

        public DaliDeviceType DeviceType { get; set; }

        public DaliDeviceState OperationCurrentState { get; set; }

        public bool IsCollisionDetected { get; set; }

        public bool IsSimulatorDevice { get; }

        public bool IsDeviceIdentificationEnabled { get; set; }

        /// <summary>
        /// Time (µs) of the last failed scan, or a time in the future before which the device is not
        /// scanned again.
        /// </summary>
        public long LastScanError { get; set; }

        /// <summary>
        /// True when the device is to be scanned again (reset, readdressed or asked for).
        /// </summary>
        public bool IsScanPending { get; set; }

        public IReadOnlyList<DaliRealBallastDeviceType> DeviceTypes => _deviceTypes;

        /// <summary>
        /// Last value read from an input device; null before the first read.
        /// </summary>
        public uint? InputValue { get; set; }

        /// <summary>
        /// Content of the memory banks read from (or held by) the device, by bank number.
        /// </summary>
        public IDictionary<byte, byte[]> MemoryBanks => _memoryBanks;

        public ByteTypedDaliInstanceProperty ActualLevel { get; }

        public ByteTypedDaliInstanceProperty MaxLevel { get; }

        public ByteTypedDaliInstanceProperty MinLevel { get; }

        public ByteTypedDaliInstanceProperty PowerOnLevel { get; }

        public ByteTypedDaliInstanceProperty SystemFailureLevel { get; }

        public ByteTypedDaliInstanceProperty PropObjVersionNo { get; }

        /// <summary>
        /// Group membership, one bit a group (bit 0: group 0).
        /// </summary>
        public UInt32TypedDaliInstanceProperty PropObjMemberOfGroups { get; }

        /// <summary>
        /// True once the device check has found the gear with its configured group membership and
        /// reported its values as initialized.
        /// </summary>
        public bool IsValuesInitialized { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Replaces the device types (IEC 62386-2xx parts) of the device.
        /// </summary>
        public void SetDeviceTypes(params DaliRealBallastDeviceType[] deviceTypes)
        {
            _deviceTypes.Clear();
            foreach (var deviceType in deviceTypes)
            {
                if (deviceType != DaliRealBallastDeviceType.None && !_deviceTypes.Contains(deviceType))
                    _deviceTypes.Add(deviceType);
            }
        }

        public bool HasDeviceType(DaliRealBallastDeviceType deviceType) => _deviceTypes.Contains(deviceType);

        /// <summary>
        /// True when a frame sent with this protocol and address reaches the device.
        /// </summary>
        public bool MatchesAddress(DaliProtocolType protocolType, DaliAddressType addressType, byte address)
        {
            if (protocolType != ProtocolType) return false;

            switch (addressType)
            {
                case DaliAddressType.Broadcast:
                    return true;
                case DaliAddressType.Single:
                    return HasShortAddress && _shortAddress == address;
                case DaliAddressType.Group:
                    return address < 16 && (PropObjMemberOfGroups.Value & (1u << address)) != 0;
                case DaliAddressType.Unaddressed:
                    return !HasShortAddress;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Stores a memory bank's content.
        /// </summary>
        public void SetMemoryBank(byte bank, byte[] content)
        {
            _memoryBanks[bank] = content ?? Array.Empty<byte>();
        }

        #endregion

        #region Private methods

        private ByteTypedDaliInstanceProperty CreateByteProperty(string id, byte value)
        {
            var property = new ByteTypedDaliInstanceProperty(Properties, id, DaliInstanceProperty.DaliInstancePropertyValueSource.Default,
                DaliMethodIds.None, DaliMethodIds.None, value, 0, 255,
                DaliInstanceProperty.DaliInstancePropertyValueReportingFrequencyType.OnChange, 0, false);
            return property;
        }

        #endregion
    }
}
