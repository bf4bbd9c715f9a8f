/*
 * Event data for changes to a line's device set, such as add, remove, clear, found or lost. It
 * also covers a device type mismatch with the configuration and a change in collision detection.
 * Each event identifies the device by engine, line, protocol and short address. DeviceAddressKey
 * packs the protocol and short address into one number for lookups.
 */
using System;

namespace Torverex.Dali
{
    public class DaliDevicesEventArgs : EventArgs
    {
        public enum DevicesEventType
        {
            Add,
            Remove,
            Clear,
            Found,
            Lost,
            DeviceTypesDoesNotMatchWithConfig,
            CollisionDetectedChanged
        }

        public DaliDevicesEventArgs(DevicesEventType eventType, Guid lineEngineId, Guid deviceId, byte lineNo, DaliProtocolType protocolType, byte shortAddress, DaliDeviceType deviceType, bool isCollisionDetected)
        {
            EventType = eventType;
            LineEngineId = lineEngineId;
            DeviceId = deviceId;
            LineNo = lineNo;
            ProtocolType = protocolType;
            ShortAddress = shortAddress;
            DeviceType = deviceType;
            IsCollisionDetected = isCollisionDetected;
        }

        private Guid _lineEngineId;

        public Guid LineEngineId
        {
            get { return _lineEngineId; }
            set { _lineEngineId = value; }
        }

        private Guid _deviceId;

        public Guid DeviceId
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }

        private DevicesEventType _eventType;

        public DevicesEventType EventType
        {
            get { return _eventType; }
            set { _eventType = value; }
        }
        
        private DaliProtocolType _protocolType;

        public DaliProtocolType ProtocolType
        {
            get { return _protocolType; }
            set { _protocolType = value; }
        }

        private byte _shortAddress;

        public byte ShortAddress
        {
            get { return _shortAddress; }
            set { _shortAddress = value; }
        }

        private byte _lineNo;

        public byte LineNo
        {
            get { return _lineNo; }
            set { _lineNo = value; }
        }

        private DaliDeviceType _deviceType;

        public DaliDeviceType DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        private bool _isCollisionDetected;

        public bool IsCollisionDetected
        {
            get { return _isCollisionDetected; }
            set { _isCollisionDetected = value; }
        }

        
        /// <summary>
        /// Derived on every read, so it follows later changes to ProtocolType or ShortAddress.
        /// </summary>
        public uint DeviceAddressKey
        {
            get { return ToDeviceAddressKey(ProtocolType, ShortAddress); }
        }

        /// <summary>
        /// Keeps only the low byte of the protocol value and places it in bits 8 to 15, with the
        /// short address in bits 0 to 7. For example, protocol 1 with address 5 gives 256 + 5 =
        /// 261. The key leaves out the line and the engine, so devices on different lines can share
        /// a key.
        /// </summary>
        public static uint ToDeviceAddressKey(DaliProtocolType protocolType, byte shortAddress)
        {
            return (((uint) (byte) protocolType) << 8) + shortAddress;
        }
    }
}
