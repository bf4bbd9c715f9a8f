using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using Torverex.Contracts.Internal;
using Torverex.Scripting.Compatibility;
using Torverex.Base.Utils;

namespace Torverex.Base.Data.Serialization
{
    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type System.Collections.BitArray
    /// </summary>
    public sealed class BitArraySerializer : IValueTypeSerializer<BitArray>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        BitArraySerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly BitArraySerializer Instance = new BitArraySerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(BitArray value)
        {
            // Bits are written in index order as "1" or "0" separated by commas; a three-bit array
            // of true, false, true becomes "1,0,1".
            var rValue = "";
            foreach (bool bit in value)
            {
                rValue += (bit ? "1" : "0") + ",";
            }
            // Removes the comma left after the last bit; an empty array gives an empty string.
            return rValue.TrimEnd(',');
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, BitArray fallbackValue, out BitArray value)
        {
            value = fallbackValue;

            if (String.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            // The converted textvalue should be a comma separated list,
            // and each element in this list should be either '0' or '1'
            var m = Regex.Match(textValue, @"^[,0-1]+$");
            if (!m.Success)
            {
                // A text with other characters reports success whenever requiresValue is false,
                // even though value stays at fallbackValue.
                return !requiresValue;
            }

            try
            {
                // Empty entries are dropped, so doubled, leading or trailing commas such as
                // ",1,,0," still yield the elements "1" and "0".
                var elements = m.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Counting only '0' and '1' characters gives the number of bits written; if it
                // differs from the element count, some element held more than one digit (for
                // example "1,01" gives 3 digits but 2 elements) and the text is rejected.
                var length = textValue.Count(c => c == '0') + textValue.Count(c => c == '1');
                if (length == elements.Length)
                {
                    value = new BitArray(elements.Length);
                    for (var i = 0; i < elements.Length; i++)
                    {
                        // Each element is known to be a single digit at this point, so anything
                        // other than "0" is a set bit.
                        value[i] = (elements[i] != "0");
                    }
                }
                else
                {
                    throw new ArgumentException("Bit array string element needs to have length pow2");
                }
            }
            catch (Exception)
            {
                value = fallbackValue;
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type bool
    /// </summary>
    public sealed class BoolSerializer : IValueTypeSerializer<bool>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        BoolSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly BoolSerializer Instance = new BoolSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(bool value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, bool fallbackValue, out bool value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            bool parseValue;
            // Boolean.TryParse accepts "True" or "False" in any case, with surrounding whitespace,
            // matching what GetTextValue writes.
            bool success = Boolean.TryParse(textValue, out parseValue);
            if (success)
            {
                value = parseValue;
            }
            // A text that is present but does not parse reports false even when requiresValue is
            // false.
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type byte
    /// </summary>
    public sealed class ByteSerializer : IValueTypeSerializer<byte>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        ByteSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly ByteSerializer Instance = new ByteSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(byte value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, byte fallbackValue, out byte value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            byte parseValue;
            // NumberStyles.Integer allows surrounding whitespace and a leading sign; values
            // outside 0 to 255 fail.
            bool success = Byte.TryParse(textValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out parseValue);
            if (success)
            {
                value = parseValue;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type char
    /// </summary>
    public sealed class CharSerializer : IValueTypeSerializer<char>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        CharSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly CharSerializer Instance = new CharSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(char value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, char fallbackValue, out char value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                // An empty or null text always reports success with fallbackValue, regardless of
                // requiresValue.
                return true;
            }

            char parseValue;
            // Char.TryParse accepts only a string of exactly one character; longer text fails and
            // keeps fallbackValue.
            bool success = Char.TryParse(textValue, out parseValue);
            if (success)
            {
                value = parseValue;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type System.DateTime
    /// </summary>
    public sealed class DateTimeSerializer : IValueTypeSerializer<DateTime>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        DateTimeSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly DateTimeSerializer Instance = new DateTimeSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(DateTime value)
        {
            // The invariant format keeps whole seconds only, so fractions of a second are lost in
            // a round trip.
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, DateTime fallbackValue, out DateTime value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }
            DateTime parseValue;
            // Text without a time zone is taken as local time; the invariant culture matches the
            // format written by GetTextValue.
            bool success = DateTime.TryParse(textValue, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out parseValue);
            if (success)
            {
                value = parseValue;
            }
            return success;
        }
    }

    /// <summary>
    /// Serializes only the time of day of a DateTime as a 24-hour "HH:mm:ss" text; the date part is
    /// dropped when writing.
    /// </summary>
    public sealed class DayTimeSerializer : IValueTypeSerializer<DateTime>
    {
        private DayTimeSerializer()
        {
        }

        public static readonly DayTimeSerializer Instance = new DayTimeSerializer();

        public string GetTextValue(DateTime value)
        {
            // The date and any fraction of a second are discarded, so 14:05:09.750 on any day is
            // written as "14:05:09".
            return value.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public bool ParseTextValue(string textValue, bool requiresValue, DateTime fallbackValue, out DateTime value)
        {
            value = fallbackValue;
            if (string.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            DateTime parsedValue;
            // The exact format requires two digits for each field; when parsing, the date becomes
            // today's date because the text holds no date.
            bool success = DateTime.TryParseExact(textValue, new[] { "HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out parsedValue);
            if (success)
            {
                value = parsedValue;
            }

            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type double[]
    /// </summary>
    public sealed class DoubleArraySerializer : IValueTypeSerializer<double[]>
    {
        DoubleArraySerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly DoubleArraySerializer Instance = new DoubleArraySerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(double[] value)
        {
            // A null array stays null and an empty array becomes an empty string, so the parser
            // can tell the two apart.
            string result = null;
            if (value != null)
            {
                if (value.Length > 0)
                {
                    result = value[0].ToString(CultureInfo.InvariantCulture);
                    for (int i = 1; i < value.Length; i++)
                    {
                        // Each further element is prefixed with ';'; the values 1.5 and -2 become
                        // "1.5;-2".
                        result += ";" + value[i].ToString(CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    result = string.Empty;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the provided textValue int value
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value, if parsing not successful, only valid if requiresValue is true</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is uses or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, double[] fallbackValue, out double[] value)
        {
            // A null text is reported as a successful null array; fallbackValue and requiresValue
            // are never used by this method.
            if (textValue == null)
            {
                value = null;
                return true;
            }

            // The empty string written by GetTextValue for an empty array reads back as an empty
            // array, so null and empty survive a round trip as distinct values.
            if (textValue.Length == 0)
            {
                value = new double[0];
                return true;
            }

            // Elements are separated by ';' because the invariant culture writes ',' as the
            // thousands separator, and AllowThousands accepts it while parsing.
            string[] strValues = textValue.Split(';');
            double[] vals = new double[strValues.Length];

            bool parseSuccess = true;
            // The loop stops at the first element that does not parse; a trailing separator such
            // as "1;2;" gives an empty last element and fails the whole array.
            for (int i = 0; parseSuccess && i < strValues.Length; i++)
            {
                parseSuccess =
                    Double.TryParse(
                        strValues[i],
                        NumberStyles.AllowDecimalPoint |
                        NumberStyles.AllowExponent |
                        NumberStyles.AllowLeadingSign |
                        NumberStyles.AllowThousands |
                        NumberStyles.AllowLeadingWhite |
                        NumberStyles.AllowTrailingWhite,
                        CultureInfo.InvariantCulture,
                        out vals[i]);
            }

            // On failure the result is null, not fallbackValue.
            value = parseSuccess ? vals : null;
            return parseSuccess;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type double
    /// </summary>
    public sealed class DoubleSerializer : IValueTypeSerializer<double>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        DoubleSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly DoubleSerializer Instance = new DoubleSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, double fallbackValue, out double value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            double parseValue;
            // These styles accept thousands separators and exponents but no currency symbol or
            // hexadecimal; with the invariant culture "1,000.5" reads as 1000.5.
            bool success = Double.TryParse(textValue, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out parseValue);
            if (success)
            {
                value = parseValue;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of enumeration types by using their integer value.
    /// </summary>
    /// <typeparam name="TEnumType">A type derived from System.Enum</typeparam>
    public sealed class EnumIntSerializer<TEnumType> : IValueTypeSerializer<TEnumType>
        where TEnumType : struct, IConvertible
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        EnumIntSerializer()
        {
            // The struct and IConvertible constraints also admit non-enum types, so the check runs
            // when the static Instance is first initialised; a failure there surfaces as a
            // TypeInitializationException.
            if (!typeof(TEnumType).IsEnum)
            {
                throw new ArgumentException("TEnumType must be an enum");
            }
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly EnumIntSerializer<TEnumType> Instance = new EnumIntSerializer<TEnumType>();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(TEnumType value)
        {
            // The cast through object to int only succeeds for enums whose underlying type is int;
            // other underlying types throw an InvalidCastException here.
            return ((int)(object)value).ToString();
        }

        /// <summary>
        /// Parses the provided textValue int value
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value, if parsing not successful, only valid if requiresValue is true</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is uses or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, TEnumType fallbackValue, out TEnumType value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            TEnumType parseValue;
            bool success;

            try
            {
                int x;
                // The text is parsed with the current culture and default integer style, unlike
                // the other numeric serializers that use the invariant culture.
                success = int.TryParse(textValue, out x);
                // This runs even when TryParse failed, in which case x is 0; the result is
                // discarded below because success is false.
                parseValue = (TEnumType)Enum.ToObject(typeof(TEnumType), x);
            }
            catch (Exception)
            {
                return false;
            }

            if (success)
            {
                value = parseValue;
            }

            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of enumeration types
    /// </summary>
    /// <typeparam name="TEnumType">A type derived from System.Enum</typeparam>
    public sealed class EnumSerializer<TEnumType> : IValueTypeSerializer<TEnumType>
        where TEnumType : struct, IConvertible
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        EnumSerializer()
        {
            // The struct and IConvertible constraints also admit non-enum types, so the check runs
            // when the static Instance is first initialised; a failure there surfaces as a
            // TypeInitializationException.
            if (!typeof(TEnumType).IsEnum)
            {
                throw new ArgumentException("TEnumType must be an enum");
            }
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly EnumSerializer<TEnumType> Instance = new EnumSerializer<TEnumType>();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(TEnumType value)
        {
            // Writes the member name, or the number when the value has no named member.
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, TEnumType fallbackValue, out TEnumType value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            TEnumType parseValue;
            // The name match ignores case; a numeric string such as "3" is also accepted by
            // Enum.TryParse, and so are comma-separated flag names.
            bool success = Enum.TryParse(textValue, true, out parseValue);
            if (success)
            {
                value = parseValue;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type float
    /// </summary>
    public sealed class FloatSerializer : IValueTypeSerializer<float>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        FloatSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly FloatSerializer Instance = new FloatSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(float value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, float fallbackValue, out float value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            float parseValue;
            // Values beyond the float range fail to parse, and extra digits are rounded to float
            // precision.
            bool success = Single.TryParse(textValue, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out parseValue);
            if (success)
            {
                value = parseValue;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type GuidDescriptionPair
    /// </summary>
    public sealed class GuidDescriptionPairSerializer : IValueTypeSerializer<GuidDescriptionPair>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        GuidDescriptionPairSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly GuidDescriptionPairSerializer Instance = new GuidDescriptionPairSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(GuidDescriptionPair value)
        {
            return value == null ? null : value.ToTextValue();
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, GuidDescriptionPair fallbackValue, out GuidDescriptionPair value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                // An empty or null text always reports success with fallbackValue, regardless of
                // requiresValue.
                return true;
            }
            // A fresh instance receives the parsed data, so fallbackValue is never modified even
            // when FromTextValue fails partway through.
            var helper = new GuidDescriptionPair();
            var success = helper.FromTextValue(textValue);
            if (success)
            {
                value = helper;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type System.Guid
    /// </summary>
    public sealed class GuidSerializer : IValueTypeSerializer<Guid>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        GuidSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly GuidSerializer Instance = new GuidSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(Guid value)
        {
            // The default format writes 32 hex digits in hyphenated groups, which Guid.TryParse
            // reads back.
            return value.ToString();
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, Guid fallbackValue, out Guid value)
        {
            value = fallbackValue;
            Guid parseValue;
            // There is no separate empty check: Guid.TryParse returns false for null or empty
            // text, so this method reports failure for them regardless of requiresValue.
            bool success = Guid.TryParse(textValue, out parseValue);
            if (success)
            {
                value = parseValue;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type HdrIntensity
    /// </summary>
    public sealed class HdrIntensitySerializer : IValueTypeSerializer<HdrIntensity>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        HdrIntensitySerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly HdrIntensitySerializer Instance = new HdrIntensitySerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(HdrIntensity value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, HdrIntensity fallbackValue, out HdrIntensity value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                // An empty or null text always reports success with fallbackValue, regardless of
                // requiresValue.
                return true;
            }

            HdrIntensity parseValue;
            bool success = HdrIntensity.TryParse(textValue, CultureInfo.InvariantCulture, out parseValue);
            if (success)
            {
                value = parseValue;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type IndexDescriptionPair
    /// </summary>
    public sealed class IndexDescriptionPairDataTypeSerializer : IValueTypeSerializer<IndexDescriptionPair>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        IndexDescriptionPairDataTypeSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly IndexDescriptionPairDataTypeSerializer Instance = new IndexDescriptionPairDataTypeSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(IndexDescriptionPair value)
        {
            return value == null ? null : value.ToTextValue();
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, IndexDescriptionPair fallbackValue, out IndexDescriptionPair value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                // An empty or null text gives fallbackValue and reports success only when no value
                // is required.
                return !requiresValue;
            }
            // A fresh instance receives the parsed data, so fallbackValue is never modified even
            // when FromTextValue fails partway through.
            var helper = new IndexDescriptionPair();
            var success = helper.FromTextValue(textValue);
            if (success)
            {
                value = helper;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type int
    /// </summary>
    public sealed class IntSerializer : IValueTypeSerializer<int>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        IntSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly IntSerializer Instance = new IntSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, int fallbackValue, out int value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            int parseValue;
            // Values outside the int range fail rather than wrap around.
            bool success = Int32.TryParse(textValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out parseValue);
            if (success)
            {
                value = parseValue;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type IPAddress
    /// </summary>
    public sealed class IpAddressSerializer : IValueTypeSerializer<IPAddress>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        IpAddressSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly IpAddressSerializer Instance = new IpAddressSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(IPAddress value)
        {
            // A null address throws here; the parser reads a null text back as a null address, but
            // this method cannot write one.
            return value.ToString();
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, IPAddress fallbackValue, out IPAddress value)
        {
            value = fallbackValue;
            // A null text is reported as a successful null address; fallbackValue and
            // requiresValue are not used for it.
            if (textValue == null)
            {
                value = null;
                return true;
            }

            // Surrounding whitespace is removed first; an empty or all-blank text then fails to
            // parse and returns false with fallbackValue.
            textValue = textValue.Trim();
            try
            {
                // IPAddress.Parse throws on text that is not an address; the catch below turns
                // that into a false result and keeps fallbackValue.
                value = IPAddress.Parse(textValue);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type long[]
    /// </summary>
    public sealed class LongArraySerializer : IValueTypeSerializer<long[]>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        LongArraySerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly LongArraySerializer Instance = new LongArraySerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(long[] value)
        {
            // A null array stays null and an empty array becomes an empty string; the values 3 and
            // -7 become "3;-7".
            string result = null;
            if (value != null)
            {
                if (value.Length > 0)
                {
                    result = value[0].ToString(CultureInfo.InvariantCulture);
                    for (int i = 1; i < value.Length; i++)
                    {
                        result += ";" + value[i].ToString(CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    result = string.Empty;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the provided textValue int value
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value, if parsing not successful, only valid if requiresValue is true</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is uses or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, long[] fallbackValue, out long[] value)
        {
            // A null text is reported as a successful null array; fallbackValue and requiresValue
            // are never used by this method.
            if (textValue == null)
            {
                value = null;
                return true;
            }

            // An empty string reads back as an empty array, matching what GetTextValue writes for
            // one.
            if (textValue.Length == 0)
            {
                value = new long[0];
                return true;
            }

            // A trailing or doubled ';' produces an empty element, which fails Int64.TryParse and
            // so fails the whole array.
            string[] strValues = textValue.Split(';');
            long[] vals = new long[strValues.Length];
            bool parseSuccess = true;
            for (int i = 0; parseSuccess && i < strValues.Length; i++)
            {
                parseSuccess =
                    Int64.TryParse(
                        strValues[i],
                        NumberStyles.Integer,
                        CultureInfo.InvariantCulture,
                        out vals[i]);
            }

            // On failure the result is null, not fallbackValue.
            value = parseSuccess ? vals : null;
            return parseSuccess;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type long
    /// </summary>
    public sealed class LongSerializer : IValueTypeSerializer<long>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        LongSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly LongSerializer Instance = new LongSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, long fallbackValue, out long value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            long parseValue;
            // Values outside the long range fail rather than wrap around.
            bool success = Int64.TryParse(textValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out parseValue);
            if (success)
            {
                value = parseValue;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type System.Nullable&lt;double&gt;
    /// </summary>
    public sealed class NullableDoubleSerializer : IValueTypeSerializer<double?>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        NullableDoubleSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly NullableDoubleSerializer Instance = new NullableDoubleSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(double? value)
        {
            // A missing value is written as null text rather than an empty string.
            return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : null;
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, double? fallbackValue, out double? value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                // An empty or null text always reports success with fallbackValue, regardless of
                // requiresValue; a null value is written as null text, so it reads back as
                // whatever fallbackValue holds.
                return true;
            }

            double result;
            bool success = Double.TryParse(textValue, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out result);
            if (success)
            {
                value = result;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type PhysicalAddress
    /// </summary>
    public sealed class PhysicalAddressSerializer : IValueTypeSerializer<PhysicalAddress>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        PhysicalAddressSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly PhysicalAddressSerializer Instance = new PhysicalAddressSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(PhysicalAddress value)
        {
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, PhysicalAddress fallbackValue, out PhysicalAddress value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                // Empty text yields a null address rather than fallbackValue and always reports
                // success.
                value = null;
                return true;
            }

            textValue = textValue.Trim();
            try
            {
                // PhysicalAddress.Parse throws on malformed text; the catch below reports false
                // and keeps fallbackValue.
                value = PhysicalAddress.Parse(textValue);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type ProPhotoColor
    /// </summary>
    public sealed class ProPhotoColorSerializer : IValueTypeSerializer<ProPhotoColor>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        ProPhotoColorSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly ProPhotoColorSerializer Instance = new ProPhotoColorSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(ProPhotoColor value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, ProPhotoColor fallbackValue, out ProPhotoColor value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            ProPhotoColor parseValue;
            // Parsing uses the invariant culture to match the format written by GetTextValue.
            bool success = ProPhotoColor.TryParse(textValue, CultureInfo.InvariantCulture, out parseValue);
            if (success)
            {
                value = parseValue;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type RgbwColor
    /// </summary>
    public sealed class RgbwColorSerializer : IValueTypeSerializer<RgbwColor>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        RgbwColorSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly RgbwColorSerializer Instance = new RgbwColorSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(RgbwColor value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, RgbwColor fallbackValue, out RgbwColor value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            RgbwColor parseValue;
            // Parsing uses the invariant culture to match the format written by GetTextValue.
            bool success = RgbwColor.TryParse(textValue, CultureInfo.InvariantCulture, out parseValue);
            if (success)
            {
                value = parseValue;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type System.Security.SecureString
    /// </summary>
    public sealed class SecureStringSerializer : IValueTypeSerializer<SecureString>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        SecureStringSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly SecureStringSerializer Instance = new SecureStringSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(SecureString value)
        {
            // The protected content is returned as an ordinary string, so the text holds the value
            // unprotected wherever it is stored.
            string result = Torverex.Base.Utils.Security.ConvertToUnsecureString(value);
            return result;
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, SecureString fallbackValue, out SecureString value)
        {
            value = fallbackValue;
            // Any non-null text, including an empty one, becomes the new value; only null keeps
            // fallbackValue, and the result is always true.
            if (textValue != null)
            {
                value = Torverex.Base.Utils.Security.ConvertToSecureString(textValue);
            }
            return true;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of types implementing ISerializableData
    /// </summary>
    /// <typeparam name="TSerializableType">A type implementing ISerializableData</typeparam>
    public sealed class SerializableSerializer<TSerializableType> : IValueTypeSerializer<TSerializableType>
        where TSerializableType : ISerializableData
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        SerializableSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly SerializableSerializer<TSerializableType> Instance = new SerializableSerializer<TSerializableType>();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(TSerializableType value)
        {
            // A null value is written as null text, which the parser reads back as fallbackValue.
            return value == null ? null : value.Serialize();
        }

        /// <summary>
        /// Parses the provided textValue int value
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value, if parsing not successful, only valid if requiresValue is true</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is uses or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, TSerializableType fallbackValue, out TSerializableType value)
        {
            value = fallbackValue;
            // An empty or null text always reports success with fallbackValue, regardless of
            // requiresValue.
            if (String.IsNullOrEmpty(textValue))
            {
                return true;
            }
            try
            {
                // The type must have a public constructor taking a single string; without one, or
                // when that constructor throws, the catch reports false and keeps fallbackValue.
                value = (TSerializableType)Activator.CreateInstance(typeof(TSerializableType), textValue);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type short
    /// </summary>
    public sealed class ShortSerializer : IValueTypeSerializer<short>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        ShortSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly ShortSerializer Instance = new ShortSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(short value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, short fallbackValue, out short value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            short parseValue;
            // Values outside -32768 to 32767 fail rather than wrap around.
            bool success = Int16.TryParse(textValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out parseValue);
            if (success)
            {
                value = parseValue;
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type Size2D
    /// </summary>
    public sealed class Size2DSerializer : IValueTypeSerializer<Size2D>
    {
        /// <summary>
        /// Private constructor to avoid external instantiation
        /// </summary>
        Size2DSerializer()
        {
        }

        /// <summary>
        /// The singleton instance of this serializer
        /// </summary>
        public static readonly Size2DSerializer Instance = new Size2DSerializer();

        /// <summary>
        /// Returns a text representation of the specified value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public string GetTextValue(Size2D value)
        {
            // Width and height are written with the invariant culture and joined by ';', so a size
            // of 2.5 by 4 becomes "2.5;4".
            return value.Width.ToString(CultureInfo.InvariantCulture) + ";" + value.Height.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the provided textValue into a value.
        /// If textValue is a null reference and requiresValue is false, returns true and assigns fallbackValue to value.
        /// If textValue is a null reference and requiresValue is true, returns false and assigns fallbackValue to value.
        /// If textValue parses successfully, returns true and assigns parsed value to value.
        /// If textValue does not parse successfully, returns false and assigns fallbackValue to value.
        /// </summary>
        /// <param name="textValue">The text value to parse</param>
        /// <param name="requiresValue">Indicates whether textValue must parse successfully to avoid a fallback value</param>
        /// <param name="fallbackValue">The fallback value to return when parsing is not possible</param>
        /// <param name="value">The parsed value returned by this method</param>
        /// <returns>True if requiresValue is false or when textValue is parsed successfully, otherwise false.</returns>
        public bool ParseTextValue(string textValue, bool requiresValue, Size2D fallbackValue, out Size2D value)
        {
            value = fallbackValue;
            if (String.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            // The width and height are separated by ';', so a thousands separator ',' written
            // inside a number does not split it.
            string[] strValues = textValue.Split(';');
            if (strValues.Length != 2)
            {
                // A wrong number of parts reports success whenever requiresValue is false, even
                // though value stays at fallbackValue.
                return !requiresValue;
            }
            double[] v = new double[2];
            // The second part is parsed only if the first succeeds; if either fails, value keeps
            // fallbackValue.
            bool success = 
                Double.TryParse(strValues[0],
                                    NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent |
                                    NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands |
                                    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
                                    CultureInfo.InvariantCulture, out v[0]) &&
                    Double.TryParse(strValues[1],
                                        NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent |
                                        NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands |
                                        NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
                                        CultureInfo.InvariantCulture, out v[1]);
            if (success)
            {
                value = new Size2D(v[0], v[1]);
            }
            return success;
        }
    }

    /// <summary>
    /// This implementation of IValueTypeSerializer serializes values of type Size3D
    /// </summary>
    public sealed class Size3DSerializer : IValueTypeSerializer<Size3D>
    {
        private Size3DSerializer()
        {
        }

        public static readonly Size3DSerializer Instance = new Size3DSerializer();

        public string GetTextValue(Size3D value)
        {
            // The three components are joined by ';' in the order X, Y, Z; 1, 2.5 and 3 become
            // "1;2.5;3".
            return value.X.ToString(CultureInfo.InvariantCulture) + ";" +
                   value.Y.ToString(CultureInfo.InvariantCulture) + ";" +
                   value.Z.ToString(CultureInfo.InvariantCulture);
        }

        public bool ParseTextValue(string textValue, bool requiresValue, Size3D fallbackValue, out Size3D value)
        {
            value = fallbackValue;
            if (string.IsNullOrEmpty(textValue))
            {
                return !requiresValue;
            }

            string[] strValues = textValue.Split(';');
            // Unlike the two-dimensional serializer, a wrong part count always fails, whatever
            // requiresValue says.
            if (strValues.Length != 3)
            {
                return false;
            }
            const NumberStyles numberStyles = NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite;
            double x, y, z;
            // Each component is parsed only if the ones before it succeeded; any failure keeps
            // fallbackValue.
            if (Double.TryParse(strValues[0], numberStyles, CultureInfo.InvariantCulture, out x) &&
                Double.TryParse(strValues[1], numberStyles, CultureInfo.InvariantCulture, out y) &&
                Double.TryParse(strValues[2], numberStyles, CultureInfo.InvariantCulture, out z))
            {
                value = new Size3D(x, y, z);
                return true;
            }
            return false;
        }
    }
}
