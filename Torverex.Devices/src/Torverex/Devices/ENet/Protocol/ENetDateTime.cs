using System;
using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Date and time as ENet messages carry it: year, month, day, hour, minute, second and
    /// millisecond, each field on its own.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ENetDateTime
    {
        public ushort Year;
        public byte Month;
        public byte Day;
        public byte Hour;
        public byte Minute;
        public byte Second;
        public ushort Millisecond;

        public ENetDateTime(DateTime dateTime)
        {
            Year = (ushort)dateTime.Year;
            Month = (byte)dateTime.Month;
            Day = (byte)dateTime.Day;
            Hour = (byte)dateTime.Hour;
            Minute = (byte)dateTime.Minute;
            Second = (byte)dateTime.Second;
            Millisecond = (ushort)dateTime.Millisecond;
        }

        /// <summary>
        /// The carried date and time; an empty or invalid value gives <see cref="System.DateTime.MinValue"/>.
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                try
                {
                    return new DateTime(Year, Month, Day, Hour, Minute, Second, Millisecond);
                }
                catch (ArgumentOutOfRangeException)
                {
                    return DateTime.MinValue;
                }
            }
        }

        public override string ToString() => DateTime.ToString("O");
    }
}
