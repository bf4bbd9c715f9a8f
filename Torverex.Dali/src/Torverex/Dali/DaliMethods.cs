namespace Torverex.Dali
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Helpers shared by the DALI instance properties, and the ids of the device methods that read
    /// and write them.
    /// </summary>
    internal static class DaliMethods
    {
        #region · Enums ·

        /// <summary>
        /// Device methods that read (Get) or write (Set) an instance property.
        /// </summary>
        public enum DaliMethodIds
        {
            None,
            InpSetInstanceAbReportTimer,
            InpGetInstanceAbReportTimer,
            InpSetInstanceAbDeadtimeTimer,
            InpGetInstanceAbDeadtimeTimer,
            InpGetInstanceAbIsSwitch
        }

        #endregion

        #region · Public methods ·

        /// <summary>
        /// Returns the value when it is one of the exceptional values, else the value clamped to
        /// minValue..maxValue.
        /// </summary>
        public static T ValidateValue<T>(T value, T minValue, T maxValue, List<T> exceptionalValues)
            where T : IComparable<T>
        {
            if (exceptionalValues != null && exceptionalValues.Contains(value))
            {
                return value;
            }

            if (value.CompareTo(minValue) < 0)
            {
                return minValue;
            }

            if (value.CompareTo(maxValue) > 0)
            {
                return maxValue;
            }

            return value;
        }

        /// <summary>
        /// Throws when the byte list does not hold exactly the data length of the property type.
        /// </summary>
        /// <exception cref="System.ArgumentException">Thrown when the length differs.</exception>
        public static void CheckByteArrayLength(List<byte> valueAsByteList, byte dataLength, byte dalPropType)
        {
            if (valueAsByteList.Count != dataLength)
            {
                throw new ArgumentException($"Property type {dalPropType} needs {dataLength} bytes, got {valueAsByteList.Count}.", nameof(valueAsByteList));
            }
        }

        #endregion
    }
}
