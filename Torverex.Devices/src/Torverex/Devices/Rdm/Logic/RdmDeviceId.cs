using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// Mutable identifier of a target fixture. Every send path builds a fresh instance, so a
    /// caller's object is never queued by reference.
    /// </summary>
    internal sealed class RdmDeviceId : IRdmDeviceId
    {
        /// <summary>
        /// The manufacturer identifier for broadcast purpose.
        /// </summary>
        public static readonly ushort BroadcastManufacturerID = 0xFFFF;

        /// <summary>
        /// The device id for broadcast purpose.
        /// </summary>
        public static readonly uint BroadcastDeviceId = 0xFFFFFFFF;

        /// <summary>
        /// The sub device id for broadcast purpose.
        /// </summary>
        public static readonly ushort BroadcastSubDeviceIndex = 0xFFFF;

        /// <summary>
        /// Fields start at zero, so an unset SubDeviceIndex addresses sub-device 0 rather than the
        /// broadcast index.
        /// </summary>
        public RdmDeviceId()
        {
        }

        public ushort ManufacturerId
        {
            get;
            set;
        }

        public uint DeviceId
        {
            get;
            set;
        }

        /// <summary>
        /// Left at zero unless set. BroadcastSubDeviceIndex is declared but not assigned by any
        /// send path here.
        /// </summary>
        public ushort SubDeviceIndex
        {
            get;
            set;
        }
    }
}
