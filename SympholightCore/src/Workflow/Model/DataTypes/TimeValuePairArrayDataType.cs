using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Internal;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// Determines the value type to be used from time events for time triggers.
    /// </summary>
    public class TimeValuePair
    {
        /// <summary>
        /// Serialized as long time only, so the date part is not preserved through ToString and
        /// TryParse.
        /// </summary>
        public DateTime Time { get; set; }
        public double Value { get; set; }

        public override string ToString()
        {
            // Text form is "time#value", with both parts written in invariant culture; for example
            // a time of 8:30 PM and 0.5 give "20:30:00#0.5".
            return this.Time.ToString("T", System.Globalization.CultureInfo.InvariantCulture) + "#" + this.Value.ToString("", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static Boolean TryParse(string valueString, out TimeValuePair timeValuePair)
        {
            Boolean retValue = false;
            timeValuePair = null;

            // Exactly one '#' is required; anything else leaves the result null and returns false.
            // A null string throws here.
            string[] values = valueString.Split('#');
            if (values.Length == 2)
            {
                DateTime time;
                double value;
                // Both parts are parsed with invariant culture so text written by ToString reads
                // back the same on any machine culture.
                if(DateTime.TryParse(values[0], System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, System.Globalization.DateTimeStyles.None, out time)
                    && double.TryParse(values[1], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    timeValuePair = new TimeValuePair { Time = time, Value = value };
                    retValue = true;
                }
            }
            return retValue;
        }

        public override bool Equals(object obj)
        {
            // The exact type check keeps a derived class from comparing equal to a base instance.
            if (!(obj is TimeValuePair pair) || this.GetType() != obj.GetType())
            {
                return false;
            }

            // The tolerance is double.Epsilon, so in practice values must be identical; 0.1 and
            // 0.1000001 are unequal.
            return pair.Time.Equals(Time) && Math.Abs(pair.Value - this.Value) < double.Epsilon;
        }

        public override int GetHashCode()
        {
            // The hash uses the exact value, which agrees with Equals only because the tolerance
            // admits no visible difference.
            return (Time.GetHashCode() * 397) ^ Value.GetHashCode();
        }
    }

    public sealed class TimeValuePairArraySerializer : IArrayValueTypeSerializer<TimeValuePair[]>
    {
        private TimeValuePairArraySerializer()
        {
        }

        /// <summary>
        /// Gets the textual representation of a value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The text string containing the textual representation of the specified value.</returns>
        public string GetTextValue(TimeValuePair[] value)
        {
            // Null input yields null and an empty array yields an empty string, so both cases stay
            // distinct after a round trip.
            string retVal = null;

            if (value != null)
            {
                var array = value;
                if (array.Length != 0)
                {
                    retVal = array[0].ToString();
                    for (var i = 1; i < array.Length; i++)
                    {
                        // Entries are separated by ';'; a null element after the first adds an
                        // empty segment, which will not parse back.
                        retVal += ";" + array[i]?.ToString();
                    }
                }
                else
                {
                    retVal = string.Empty;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Parses a textual representation of a value and returns a parsed value.
        /// </summary>
        /// <param name="textValue">The text value.</param>
        /// <param name="requiresValue">if set to true, an error is issued if text value is <c>null</c>.</param>
        /// <param name="fallbackValue">The fallback value.</param>
        /// <param name="value">The parsed value or <c>null</c>, if not successful.</param>
        /// <returns>
        ///   <c>true</c> if parsing was successful, otherwise <c>false</c>.
        /// </returns>
        /// <remarks>
        /// The value type is null, if the text value is empty; this is explicitly allowed.
        /// </remarks>
        public bool ParseTextValue(string textValue, bool requiresValue, TimeValuePair[] fallbackValue, out TimeValuePair[] value)
        {
            // Null text is accepted as a null array; requiresValue and fallbackValue play no part
            // in this method.
            if (textValue == null)
            {
                value = null;

                return true;
            }

            if (textValue.Length == 0)
            {
                // An empty string maps to an empty array rather than null, mirroring GetTextValue.
                value = new TimeValuePair[0];

                return true;
            }

            var strValues = textValue.Split(';');
            var arrayValues = new TimeValuePair[strValues.Length];
            bool retVal = true;
            // Parsing stops at the first bad entry, and the whole result is then null, never a
            // partial array.
            for (int i = 0; retVal && i < strValues.Length; ++i)
            {
                retVal = TimeValuePair.TryParse(strValues[i], out arrayValues[i]);
            }
            value = retVal ? arrayValues : null;

            return retVal;
        }

        public IList<string> GetTextValues(TimeValuePair[] values)
        {
            if (values == null)
            {
                // Unlike GetTextValue, null yields an empty list, so null and empty arrays cannot
                // be told apart here.
                return new List<string>();
            }
            List<string> retVal = new List<string>(values.Length);
            if (values.Length != 0)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // A null element throws here.
                    retVal.Add(values[i].ToString());
                }
            }
            return retVal;
        }

        public bool ParseTextValues(IReadOnlyList<string> textValues, bool requiresValue, TimeValuePair[] fallbackValue, out TimeValuePair[] value)
        {
            // A null list gives a null array and an empty list gives an empty one, both reported
            // as success.
            if (textValues == null)
            {
                value = null;
                return true;
            }

            if (textValues.Count == 0)
            {
                value = new TimeValuePair[0];

                return true;
            }
            TimeValuePair[] arrayValues = new TimeValuePair[textValues.Count];
            bool retVal = true;
            for (int i = 0; i < textValues.Count; i++)
            {
                // One failed entry makes the whole parse fail and leaves value null.
                retVal &= TimeValuePair.TryParse(textValues[i], out arrayValues[i]);
                if (!retVal)
                    break;
            }

            value = retVal ? arrayValues : null;

            return retVal;
        }

        /// <summary>
        /// A single instance that can be used for all objects.
        /// </summary>
        public static readonly TimeValuePairArraySerializer Instance = new TimeValuePairArraySerializer();
    }

    /// <summary>
    /// Value type that represents a TimePair.
    /// </summary>
    /// <seealso cref="ValueTypeBlockDataType{TValueType}" />
    internal sealed class TimeValuePairArrayDataType : ValueTypeBlockDataType<TimeValuePair[]>, IDesignTimeBlockArrayDataType<TimeValuePair[]>
    {
        /// <summary>
        /// The array is flagged non-numeric, so it is not treated as a numeric type by the base
        /// class.
        /// </summary>
        private TimeValuePairArrayDataType()
            : base("TimeValuePair[]", false, TimeValuePairArraySerializer.Instance)
        {
        }

        /// <summary>
        /// Creates a new design-time instance.
        /// </summary>
        /// <param name="owner">The block that owns the port.</param>
        /// <param name="description">The port description.</param>
        /// <returns>The new design-time instance.</returns>
        public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
        {
            // This type supports block properties only; creating a port always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates a new design-time instance.
        /// </summary>
        /// <param name="owner">The block that owns the property.</param>
        /// <param name="description">The property description.</param>
        /// <returns>The new design-time instance.</returns>
        public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner, BlockPropertyDescriptor description)
        {
            // The descriptor must carry TimeValuePair[] for both type arguments, or this cast
            // throws.
            var specificDescriptor = (BlockPropertyDescriptor<TimeValuePair[], TimeValuePair[]>)description;
            return new TimeValuePairArrayDesignTimeBlockProperty(specificDescriptor, owner, specificDescriptor.InitialValue);
        }

        /// <summary>
        /// Creates a new runtime instance.
        /// </summary>
        /// <param name="owner">The block that owns the port.</param>
        /// <param name="description">The port description.</param>
        /// <param name="attributes">The port attributes.</param>
        /// <returns>The new runtime instance.</returns>
        public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description, IPortAttribute[] attributes)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates a new runtime instance.
        /// </summary>
        /// <param name="owner">The block that owns the property.</param>
        /// <param name="description">The property description.</param>
        /// <returns>The new runtime instance.</returns>
        public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
        {
            var specificDescriptor = (BlockPropertyDescriptor<TimeValuePair[], TimeValuePair[]>)description;
            return new TimeValuePairArrayRuntimeBlockProperty(owner, specificDescriptor, specificDescriptor.InitialValue);
        }

        /// <summary>
        /// Creates a suitable descriptor for the given source, potentially converting the value.
        /// </summary>
        /// <param name="source">The source block property descriptor.</param>
        /// <returns>The suitable descriptor or null, if no descriptor can be constructed.</returns>
        /// <remarks>
        /// This method needs to be implemented only for property data types. Port data types will not use this method; implementations should throw an exception if the method is called for a port's data type.
        /// </remarks>
        public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
        {
            throw new NotSupportedException();
        }

        protected override bool CheckCanConvert(Type from)
        {
            // No conversion from any other type is allowed, so DoConvert should never be reached
            // through the checked paths.
            return false;
        }

        protected override TimeValuePair[] DoConvert<TOtherType>(TOtherType other)
        {
            throw new NotSupportedException();
        }

        public IList<string> GetTextValuesForDesignTime(TimeValuePair[] value)
        {
            return TimeValuePairArraySerializer.Instance.GetTextValues(value);
        }

        public bool ParseTextValuesForDesignTime(IReadOnlyList<string> textValues, TimeValuePair[] fallbackValue, out TimeValuePair[] value)
        {
            // requiresValue is always passed as false in design-time parsing.
            return TimeValuePairArraySerializer.Instance.ParseTextValues(textValues, false, fallbackValue, out value);
        }

        /// <summary>
        /// A single instance that can be used for all objects.
        /// </summary>
        public static TimeValuePairArrayDataType Instance = new TimeValuePairArrayDataType();
    }
}
