using System;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Contracts.Internal.Enet;

namespace Torverex.Devices.Interfaces.EBus
{
    /// <summary>
    /// Represents a connected eBus device.
    /// </summary>
    sealed class EBusDeviceInfo: IEBusDeviceInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EBusDeviceInfo" /> class.
        /// </summary>
        /// <param name="timeslot">The timeslot the device is on.</param>
        /// <param name="uid">The eBus device's UID.</param>
        /// <param name="type">The eBus device's type.</param>
        /// <param name="version1">eBus version number 1.</param>
        /// <param name="version2">eBus version number 2.</param>
        /// <param name="version3">eBus version number 3.</param>
        /// <param name="state">The device's connection state.</param>
        public EBusDeviceInfo(byte timeslot, UInt64 uid, byte type, byte version1, byte version2, byte version3, EBusConnectionState state)
        {
            // Timeslot and ConnectionState are the only members with setters, so the same instance
            // can follow a device that moves slot or changes state while its identity fields stay
            // fixed.
            this.Timeslot = timeslot;
            this.ConnectionState = state;

            // Uid, type and the three version bytes are set only here and are read-only
            // afterwards.
            this.uid = uid;
            this.type = type;
            this.version1 = version1;
            this.version2 = version2;
            this.version3 = version3;
        }

        /// <summary>
        /// Plain fields with no locking, so a reader on another thread may see either the old or
        /// the new value.
        /// </summary>
        byte timeslot;
        public byte Timeslot
        {
            get
            {
                return timeslot;
            }
            set
            {
                timeslot = value;
            }
        }
         

        EBusConnectionState connectionState;
        public EBusConnectionState ConnectionState
        {
            get
            {
                return connectionState;
            }
            set
            {
                connectionState = value;
            }
        }

        /// <summary>
        /// Equality is not overridden, so list lookups such as IndexOf compare these objects by
        /// reference, not by Uid.
        /// </summary>
        UInt64 uid;

        /// <summary>
        /// Gets the device's unique id.
        /// </summary>
        public UInt64 Uid
        {
            get
            {
                return uid;
            }
        }

        byte type;

        /// <summary>
        /// Gets the device's type.
        /// </summary>
        public byte Type
        {
            get
            {
                return type;
            }
        }

        byte version1;

        /// <summary>
        /// Gets the device's first version number.
        /// </summary>
        public byte Version1
        {
            get
            {
                return version1;
            }
        }

        byte version2;

        /// <summary>
        /// Gets the device's second version number.
        /// </summary>
        public byte Version2
        {
            get
            {
                return version2;
            }
        }

        byte version3;

        /// <summary>
        /// Gets the device's third version number.
        /// </summary>
        public byte Version3
        {
            get
            {
                return version3;
            }
        }
    }
}
