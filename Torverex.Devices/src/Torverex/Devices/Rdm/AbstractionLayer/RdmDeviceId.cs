using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.AbstractionLayer
{
    /// <exclude mark="True" />
    internal sealed class RdmDeviceId : IRdmDeviceId
    {
        /// <summary>
        /// Manufacturer id addressing all RDM devices.
        /// </summary>
        public static readonly ushort BroadcastManufacturerIdAllRdmDevices = 0xffff;

        /// <summary>
        /// Device id addressing all RDM devices.
        /// </summary>
        public static readonly uint BroadcastDeviceIdAllRdmDevices = 0xffffffff;

        /// <summary>
        /// Sub device index addressing all sub devices.
        /// </summary>
        public static readonly ushort BroadcastSubDeviceIndexAll = 0xffff;

        /// <summary>
        /// All parts default to zero, not to the broadcast values, so an id built with an object
        /// initializer that omits a part targets zero for that part.
        /// </summary>
        private ushort _manufacturerId;
        private uint _deviceId;
        private ushort _subDeviceId;
        
        public RdmDeviceId()
        {

        }
        /// <summary>
        /// Gets the manufacturer id part of the Uid.
        /// </summary>
        public ushort ManufacturerId
        {
            get
            {
                return _manufacturerId;
            }

            set
            {
                _manufacturerId = value;
            }
        }

        /// <summary>
        /// Gets the device id part of the Uid.
        /// </summary>
        public uint DeviceId
        {
            get
            {
                return _deviceId;
            }

            set
            {
                _deviceId = value;
            }
        }

        /// <summary>
        /// Gets or sets the sub device index.
        /// </summary>
        /// <value>The sub device index.</value>
        public ushort SubDeviceIndex
        {
            get { return _subDeviceId; }
            set { _subDeviceId = value; }
        }
    }
}
