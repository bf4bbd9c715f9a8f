namespace SympholightCore.Workflow.Blocks.Misc.Engine {
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using global::Torverex.Scripting.Compatibility;
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model.DataTypes;

    /// <summary>
    /// The conversions to the object-typed outputs (date/time, color, HDR intensity).
    /// </summary>
    internal partial class ConverterRuntimeBlock {
        /// <summary>
        /// Splits a date text into its three numbers and the rest (e.g. the time of day).
        /// </summary>
        private static readonly Regex _dateRegex = new Regex(@"^\s*(\d{1,4})[./-](\d{1,2})[./-](\d{1,4})(.*)$");

        /// <summary>
        /// Numbers are taken as milliseconds (the inverse of the conversion from date/time); text
        /// is read in the order of the input date order property. An input type with no branch
        /// here, or text that is no date, leaves the output unchanged.
        /// </summary>
        private void ConvertToDateTime(RuntimeDataPort inPort, RuntimeDataPort<object> outPort) {
            if (inPort.DataType == ObjectDataType.Instance && inPort.CurrentValue is DateTime) {
                outPort.SetValueFromOwner(this, inPort.CurrentValue);
            } else if (inPort.DataType == Int64DataType.Instance) {
                outPort.SetValueFromOwner(this, new DateTime((long) inPort.CurrentValue * 10000));
            } else if (inPort.DataType == DoubleDataType.Instance) {
                outPort.SetValueFromOwner(this, new DateTime(Convert.ToInt64((double) inPort.CurrentValue) * 10000));
            } else if (inPort.DataType == StringDataType.Instance) {
                DateTime result;
                if (TryParseDate((string) inPort.CurrentValue, out result)) {
                    outPort.SetValueFromOwner(this, result);
                }
            }
        }

        private void ConvertToProPhotoColor(RuntimeDataPort inPort, RuntimeDataPort<object> outPort) {
            if (inPort.DataType == ObjectDataType.Instance && inPort.CurrentValue is ProPhotoColor) {
                outPort.SetValueFromOwner(this, inPort.CurrentValue);
            } else if (inPort.DataType == StringDataType.Instance) {
                ProPhotoColor result;
                if (ProPhotoColor.TryParse((string) inPort.CurrentValue, _currentCulture, out result)) {
                    outPort.SetValueFromOwner(this, result);
                }
            }
        }

        private void ConvertToHdrIntensity(RuntimeDataPort inPort, RuntimeDataPort<object> outPort) {
            if (inPort.DataType == ObjectDataType.Instance && inPort.CurrentValue is HdrIntensity) {
                outPort.SetValueFromOwner(this, inPort.CurrentValue);
            } else if (inPort.DataType == DoubleDataType.Instance) {
                outPort.SetValueFromOwner(this, new HdrIntensity((float) (double) inPort.CurrentValue));
            } else if (inPort.DataType == StringDataType.Instance) {
                HdrIntensity result;
                if (HdrIntensity.TryParse((string) inPort.CurrentValue, _currentCulture, out result)) {
                    outPort.SetValueFromOwner(this, result);
                }
            }
        }

        /// <summary>
        /// Reads "a/b/c [time]" (also with '.' or '-') in the configured date order; other text is
        /// parsed with the current culture.
        /// </summary>
        private bool TryParseDate(string text, out DateTime result) {
            result = DateTime.MinValue;
            if (text == null) {
                return false;
            }

            var match = _dateRegex.Match(text);
            if (!match.Success) {
                return DateTime.TryParse(text, _currentCulture, DateTimeStyles.None, out result);
            }

            int first = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            int second = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            int third = int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
            int day, month, year;
            switch (GetPropertyValue<ConverterBlock.AvailableDateOrders, ConverterBlock.AvailableDateOrders>(ConverterBlock.InputDateOrder)) {
                case ConverterBlock.AvailableDateOrders.MonthDayYear:
                    month = first; day = second; year = third;
                    break;
                case ConverterBlock.AvailableDateOrders.YearMonthDay:
                    year = first; month = second; day = third;
                    break;
                default:
                    day = first; month = second; year = third;
                    break;
            }

            var time = TimeSpan.Zero;
            var rest = match.Groups[4].Value.Trim();
            if (rest.Length > 0 && !TimeSpan.TryParse(rest, CultureInfo.InvariantCulture, out time)) {
                return false;
            }

            try {
                result = new DateTime(year, month, day).Add(time);
                return true;
            } catch (ArgumentOutOfRangeException) {
                return false;
            }
        }
    }
}
