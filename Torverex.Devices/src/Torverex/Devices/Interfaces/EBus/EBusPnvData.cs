using System;
using System.Linq;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.Interfaces.EBus
{
    /// <summary>
    /// Represents eBus data to be sent to one specific network variable (sNVT or cNVT) on an eBus device.
    /// </summary>
    public sealed class EBusPnvData: IEBusPnvData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EBusPnvData" /> class.
        /// </summary>
        /// <param name="targetTimeslot">The timeslot of the device to which this data should be sent.</param>
        /// <param name="networkVariable">The network variable to which this data should be sent.</param>
        /// <param name="data1">The lowest data byte.</param>
        /// <param name="data2">The second lowest byte.</param>
        /// <param name="data3">The third lowest byte.</param>
        /// <param name="data4">The fourth lowest byte.</param>
        public EBusPnvData(byte targetTimeslot, EBusPnv networkVariable, byte data1, byte data2, byte data3, byte data4)
        {
            timeslot = targetTimeslot;
            nv = networkVariable;
            this.data1 = data1;
            this.data2 = data2;
            this.data3 = data3;
            this.data4 = data4;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EBusPnvData" /> class.
        /// </summary>
        /// <param name="targetTimeslot">The timeslot of the device to which this data should be sent.</param>
        /// <param name="networkVariable">The network variable to which this data should be sent.</param>
        /// <param name="data">The 32-bit unsigned data value.</param>
        public EBusPnvData(byte targetTimeslot, EBusPnv networkVariable, UInt32 data)
        {
            timeslot = targetTimeslot;
            nv = networkVariable;
            // Little-endian split: 0x11223344 gives data1=0x44, data2=0x33, data3=0x22,
            // data4=0x11.
            data1 = (byte)(data & 0xFF);
            data2 = (byte)((data >> 8) & 0xFF);
            data3 = (byte)((data >> 16) & 0xFF);
            data4 = (byte)((data >> 24) & 0xFF);
        }

        byte timeslot;

        /// <summary>
        /// Gets the timeslot of the device to which this data should be sent.
        /// </summary>
        public byte Timeslot
        {
            get
            {
                return timeslot;
            }
        }

        EBusPnv nv;

        /// <summary>
        /// Gets the network variable to which this data should be sent.
        /// </summary>
        public EBusPnv NetworkVariable
        {
            get
            {
                return nv;
            }
        }

        /// <summary>
        /// Gets the 32-bit value built from the four data bytes.
        /// </summary>
        public UInt32 Data
        {
            get
            {
                // Inverse of the UInt32 constructor, so Data returns the value passed in; bytes
                // 0x44,0x33,0x22,0x11 give 0x11223344.
                return Data1 | (UInt32)Data2 << 8 | (UInt32)Data3 << 16 | (UInt32)Data4 << 24;
            }
        }

        byte data1;

        /// <summary>
        /// Gets the lowest data byte.
        /// </summary>
        public byte Data1
        {
            get
            {
                return data1;
            }
        }

        byte data2;

        /// <summary>
        /// Gets the second lowest byte.
        /// </summary>
        public byte Data2
        {
            get
            {
                return data2;
            }
        }

        byte data3;

        /// <summary>
        /// Gets the third lowest byte.
        /// </summary>
        public byte Data3
        {
            get
            {
                return data3;
            }
        }

        byte data4;

        /// <summary>
        /// Gets the fourth lowest byte.
        /// </summary>
        public byte Data4
        {
            get
            {
                return data4;
            }
        }
    }
}
