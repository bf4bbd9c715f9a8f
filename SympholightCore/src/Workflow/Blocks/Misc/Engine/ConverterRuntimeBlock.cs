/*
 * Converts the value on the block's first input data port to the data type of its first output
 * data port. The output port's data type picks the converter, and for object outputs the
 * OutputPortTypes property names the target: DateTime, ProPhotoColor or HdrIntensity. Each run
 * first refreshes the shared culture field if the localization port or property triggered it. It
 * then checks the input, and if the input still depends on other blocks it returns those blocks
 * instead of converting. Creating ports and changing the date order, date-time format or
 * localization properties schedule a new run. The culture field is kept across runs and formats
 * numbers, dates, colors and intensities.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using global::Torverex.Scripting.Compatibility;
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model;
    using SympholightCore.Workflow.Model.DataTypes;
    using SympholightCore.Workflow.Model.Descriptors;

    internal partial class ConverterRuntimeBlock : RuntimeBlock {
        /// <summary>
        /// Culture used for text conversions; it starts as the current culture and changes only
        /// when the localization port or property triggers a run.
        /// </summary>
        private CultureInfo _currentCulture = CultureInfo.CurrentCulture;

        /// <summary>
        /// Passes ConverterBlock.Type so the base class knows this runtime block belongs to the
        /// converter block type; the other arguments are forwarded unchanged.
        /// </summary>
        public ConverterRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, string targetId = null)
            : base(owner, notifyInitialized, ConverterBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId) {
        }

        /// <summary>
        /// Empty or null gives the current culture, "invariant" the invariant culture; an unknown
        /// name falls back to the current culture instead of throwing.
        /// </summary>
        public static CultureInfo GetCultureInfo(string localization) {
            try {
                if (string.IsNullOrEmpty(localization)) {
                    return CultureInfo.CurrentCulture;
                }
                // The comparison is exact and case-sensitive, so any other spelling, such as
                // "Invariant", goes to the CultureInfo constructor instead.
                if (localization == "invariant") {
                    return CultureInfo.InvariantCulture;
                }
                // The false argument ignores user overrides of the culture's settings.
                return new CultureInfo(localization, false);
            } catch (Exception) {
                return CultureInfo.CurrentCulture;
            }
        }

        /// <summary>
        /// Returns false when there is no input port, or when the input is ready but there is no
        /// output port. Returns true after a conversion and also while waiting, in which case the
        /// pending blocks come back through waitingForBlocks.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor,
            RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks,
            ref bool blockRequestedReschedule) {
            // The out parameter has to be assigned on every path; null tells the engine this run
            // waits on nothing unless a later step fills it.
            waitingForBlocks = null;
            // The port branch matches the descriptor by reference, while the property branch below
            // matches by Identifier.
            if (initiatorDescriptor == ConverterBlock.Localization.PortDescriptor) {
                var localization = GetPort(ConverterBlock.Localization.PortDescriptor) as RuntimeDataPort<string>;
                if (localization != null) {
                    bool result;
                    string value;
                    // The localization port's pending blocks are written straight into the out
                    // parameter. They are still returned after a conversion unless the input
                    // port's wait list replaces them.
                    result = localization.GetValue(localization, out value, out waitingForBlocks);
                    // The culture is kept while the localization port still waits on other blocks.
                    if (result && waitingForBlocks == null) {
                        _currentCulture = GetCultureInfo(value);
                    }
                }
            } else {
                var blockPropertyDescriptor = initiatorDescriptor as BlockPropertyDescriptor;
                if (blockPropertyDescriptor != null && blockPropertyDescriptor.Identifier == ConverterBlock.Localization.PropertyDescriptor.Identifier) {
                    // The as cast yields null if the property is not a string property, and then
                    // the culture is left as it was.
                    var property = GetProperty(ConverterBlock.Localization.PropertyDescriptor) as RuntimeBlockProperty<string>;
                    if (property != null) {
                        var value = property.Value;
                        // A null or empty property value resets the culture to the current culture
                        // through GetCultureInfo.
                        _currentCulture = GetCultureInfo(value);
                    }
                }
            }

            // The output port is looked up only after the input is known to be ready, so a waiting
            // run never touches it.
            RuntimeDataPort outPort = null;
            RuntimeDataPort inPort = null;

            // Only the first input port and the first output port are used; any later ones are
            // ignored.
            for (var i = 0; i < Ports.Count; i++) {
                if (Ports[i].PortDescriptor.Direction == PortDirection.In) {
                    inPort = (RuntimeDataPort) Ports[i];
                    break;
                }
            }

            if (inPort != null) {
                // The value out of this call is not used; the converters read inPort.CurrentValue
                // instead, so the call matters here for its wait list.
                inPort.GetValue(inPort, out var inValueObject, out var inWaitingForBlocks);
                // Conversion runs only when the input has no pending blocks; otherwise those
                // blocks are returned for the engine to wait on.
                if (inWaitingForBlocks == null) {
                    for (var i = 0; i < Ports.Count; i++) {
                        if (Ports[i].PortDescriptor.Direction == PortDirection.Out) {
                            outPort = (RuntimeDataPort) Ports[i];
                            break;
                        }
                    }

                    // An input that is ready but has nowhere to go reports failure without
                    // converting.
                    if (outPort == null) {
                        return false;
                    }

                    // Data types are compared by reference to their singleton instances. Concrete
                    // outputs are handled first, then the object outputs, which also need
                    // OutputPortTypes to name the target.
                    if (outPort.DataType == DoubleDataType.Instance) {
                        ConvertToDouble(inPort, (RuntimeDataPort<double>) outPort);
                    } else if (outPort.DataType == BoolDataType.Instance) {
                        ConvertToBool(inPort, (RuntimeDataPort<bool>) outPort);
                    } else if (outPort.DataType == Int64DataType.Instance) {
                        ConvertToInt64(inPort, (RuntimeDataPort<long>) outPort);
                    } else if (outPort.DataType == StringDataType.Instance) {
                        ConvertToString(inPort, (RuntimeDataPort<string>) outPort);
                    } else if (outPort.DataType == ObjectDataType.Instance && GetPropertyValue<string, string>(ConverterBlock.OutputPortTypes) == DateTimeDataType.Instance.Name) {
                        ConvertToDateTime(inPort, (RuntimeDataPort<object>) outPort);
                    } else if (outPort.DataType == ObjectDataType.Instance && GetPropertyValue<string, string>(ConverterBlock.OutputPortTypes) == ProPhotoColorDataType.Instance.Name) {
                        ConvertToProPhotoColor(inPort, (RuntimeDataPort<object>) outPort);
                    } else if (outPort.DataType == ObjectDataType.Instance && GetPropertyValue<string, string>(ConverterBlock.OutputPortTypes) == HdrIntensityDataType.Instance.Name) {
                        ConvertToHdrIntensity(inPort, (RuntimeDataPort<object>) outPort);
                    } else {
                        // An output type with no matching branch throws rather than leaving the
                        // output unset.
                        throw new InvalidOperationException($"ConverterBlock: Invalid conversion to port type: {outPort.DataType}");
                    }
                } else {
                    // The input's pending blocks are copied into a new list, which replaces any
                    // list left in the out parameter by the localization port.
                    waitingForBlocks = new List<RuntimeBlock>();
                    waitingForBlocks.AddRange(inWaitingForBlocks);
                }
            } else {
                // Without an input port there is nothing to convert.
                return false;
            }

            return true;
        }

        protected override void OnPortCreated(RuntimePort port) {
            base.OnPortCreated(port);
            // A new "DataOut" port reschedules through the Int64 input port so the block converts
            // again with the new output type.
            if (port.PortDescriptor.Identifier == "DataOut") {
                ScheduleBlock(GetPort(ConverterBlock.Int64PortIn), null);
            } else if (port.PortDescriptor.Identifier == ConverterBlock.Localization.PortDescriptor.Identifier) {
                // Scheduling with the localization port as initiator makes the next run read the
                // culture from that port.
                ScheduleBlock(GetPort(ConverterBlock.Localization.PortDescriptor), null);
            }
        }

        /// <summary>
        /// Only properties that change formatting or parsing reschedule the block. InputDateOrder
        /// and DateTimeFormat are matched by reference, the localization property by Identifier.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeBlockProperty property) {
            base.OnPropertyChanged(property);

            if (property.Descriptor == ConverterBlock.InputDateOrder) {
                // The property is passed as initiator. For the localization property, RunInternal
                // recognises it by identifier and reloads the culture.
                ScheduleBlock(property);
            } else if (property.Descriptor == ConverterBlock.DateTimeFormat) {
                ScheduleBlock(property);
            } else if (property.Descriptor.Identifier == ConverterBlock.Localization.PropertyDescriptor.Identifier) {
                ScheduleBlock(property);
            }
        }

        /// <summary>
        /// An input type with no branch here leaves the output unchanged.
        /// </summary>
        private void ConvertToString(RuntimeDataPort inPort, RuntimeDataPort<string> outPort) {
            // Stays null only in the double branch when the rounding rule is none of the three
            // handled, and the output is then set to null.
            string result = null;
            if (inPort.DataType == StringDataType.Instance) {
                outPort.SetValueFromOwner(this, inPort.CurrentValue);
            } else if (inPort.DataType == BoolDataType.Instance) {
                // Gives "True" or "False" whatever the culture field holds.
                result = Convert.ToString((bool) inPort.CurrentValue);
                outPort.SetValueFromOwner(this, result);
            } else if (inPort.DataType == ObjectDataType.Instance && inPort.CurrentValue is DateTime) {
                // A null or empty format uses the default general pattern of the chosen culture.
                var format = GetPropertyValue<string, string>(ConverterBlock.DateTimeFormat);
                var dateTimeValue = (DateTime) inPort.CurrentValue;
                // An invalid custom format throws FormatException, which is caught here.
                try {
                    result = dateTimeValue.ToString(format, _currentCulture);
                } catch (Exception) {
                    // A failed format writes an empty string, so downstream blocks still receive a
                    // value.
                    result = string.Empty;
                }

                outPort.SetValueFromOwner(this, result);
            } else if (inPort.DataType == ObjectDataType.Instance && inPort.CurrentValue is HdrIntensity) {
                result = Convert.ToString((HdrIntensity) inPort.CurrentValue, _currentCulture);
                outPort.SetValueFromOwner(this, result);
            } else if (inPort.DataType == ObjectDataType.Instance && inPort.CurrentValue is ProPhotoColor) {
                result = Convert.ToString((ProPhotoColor) inPort.CurrentValue, _currentCulture);
                outPort.SetValueFromOwner(this, result);
            } else if (inPort.DataType == DoubleDataType.Instance) {
                // The unboxing cast requires the boxed value to be exactly a double.
                var inValue = (double) inPort.CurrentValue;
                var currentRule = GetProperty<RoundingRules, RoundingRules>(ConverterBlock.MathRoundingRules).Value;
                // Each rule outputs a whole number: Round rounds half to even (2.5 gives "2"),
                // RoundDown truncates toward zero (-2.7 gives "-2"), RoundUp adds 1 to any
                // fraction (2.1 gives "3", -2.7 gives "-1").
                if (currentRule == RoundingRules.Round) {
                    result = Convert.ToString(Math.Round(inValue), _currentCulture);
                } else if (currentRule == RoundingRules.RoundDown) {
                    result = Convert.ToString(Math.Truncate(inValue), _currentCulture);
                } else if (currentRule == RoundingRules.RoundUp) {
                    var truncated = Math.Truncate(inValue);
                    // The epsilon test holds only when the value has no fractional part, so 3.0
                    // stays "3" rather than becoming "4".
                    if (Math.Abs(truncated - inValue) < double.Epsilon) {
                        result = Convert.ToString(inValue, _currentCulture);
                    } else {
                        result = Convert.ToString(truncated + 1, _currentCulture);
                    }
                }

                outPort.SetValueFromOwner(this, result);
            } else if (inPort.DataType == Int64DataType.Instance) {
                // This uses the thread's current culture, not the culture field.
                result = Convert.ToString((long) inPort.CurrentValue);
                outPort.SetValueFromOwner(this, result);
            }
        }

        private void ConvertToInt64(RuntimeDataPort inPort, RuntimeDataPort<long> outPort) {
            // This initial value is written when the rounding rule is none of the three handled
            // ones.
            long result = long.MinValue;
            if (inPort.DataType == Int64DataType.Instance) {
                outPort.SetValueFromOwner(this, inPort.CurrentValue);
            } else if (inPort.DataType == BoolDataType.Instance) {
                // true gives 1 and false gives 0.
                result = Convert.ToInt64((bool) inPort.CurrentValue);
                outPort.SetValueFromOwner(this, result);
            } else if (inPort.DataType == DoubleDataType.Instance) {
                var value = (double) inPort.CurrentValue;
                // Clamping before the rounding rules keeps values beyond long's range out of the
                // conversion to Int64.
                if (value < long.MinValue) {
                    // Values below the range become long.MinValue, which is exactly representable,
                    // so the rounding rules below convert it without overflow.
                    value = long.MinValue;
                } else if (value >= long.MaxValue) {
                    outPort.SetValueFromOwner(this, long.MaxValue);
                    return;
                }

                var currentRule = GetProperty<RoundingRules, RoundingRules>(ConverterBlock.MathRoundingRules).Value;
                if (currentRule == RoundingRules.Round) {
                    // Convert.ToInt64 rounds half to even, so 2.5 gives 2 and 3.5 gives 4.
                    result = Convert.ToInt64(value);
                } else if (currentRule == RoundingRules.RoundDown) {
                    result = Convert.ToInt64(Math.Truncate(value));
                } else if (currentRule == RoundingRules.RoundUp) {
                    var truncated = Math.Truncate(value);
                    if (Math.Abs(truncated - value) < double.Epsilon) {
                        result = Convert.ToInt64(value);
                    } else {
                        // For example, 2.1 truncates to 2 and becomes 3, and -2.7 truncates to -2
                        // and becomes -1.
                        result = Convert.ToInt64(truncated + 1);
                    }
                }

                outPort.SetValueFromOwner(this, result);
            } else if (inPort.DataType == StringDataType.Instance) {
                // Text is parsed with the current thread culture, not _currentCulture; invalid
                // text throws.
                result = Convert.ToInt64((string) inPort.CurrentValue);
                outPort.SetValueFromOwner(this, result);
            } else if (inPort.DataType == ObjectDataType.Instance && inPort.CurrentValue is DateTime) {
                // Ticks are 100 ns, so dividing by 10000 gives milliseconds since 0001-01-01, e.g.
                // 1 s is 10,000,000 ticks, giving 1000.
                result = Convert.ToInt64(((DateTime) inPort.CurrentValue).Ticks / 10000);
                outPort.SetValueFromOwner(this, result);
            }
        }

        /// <summary>
        /// An input type with no branch here leaves the output unchanged.
        /// </summary>
        private void ConvertToBool(RuntimeDataPort inPort, RuntimeDataPort<bool> outPort) {
            if (inPort.DataType == BoolDataType.Instance) {
                outPort.SetValueFromOwner(this, inPort.CurrentValue);
            } else if (inPort.DataType == DoubleDataType.Instance) {
                // Any non-zero value, including NaN, gives true; only 0 and -0 give false.
                var result = Convert.ToBoolean((double) inPort.CurrentValue);
                outPort.SetValueFromOwner(this, result);
            } else if (inPort.DataType == Int64DataType.Instance) {
                // Any non-zero number gives true.
                var result = Convert.ToBoolean((long) inPort.CurrentValue);
                outPort.SetValueFromOwner(this, result);
            } else if (inPort.DataType == StringDataType.Instance) {
                // Only "True" or "False", in any case, parse; other text throws.
                var result = Convert.ToBoolean((string) inPort.CurrentValue);
                outPort.SetValueFromOwner(this, result);
            }
        }

        private void ConvertToDouble(RuntimeDataPort inPort, RuntimeDataPort<double> outPort) {
            if (inPort.DataType == BoolDataType.Instance) {
                var result = Convert.ToDouble((bool) inPort.CurrentValue);
                outPort.SetValueFromOwner(this, result);
            } else if (inPort.DataType == DoubleDataType.Instance) {
                outPort.SetValueFromOwner(this, inPort.CurrentValue);
            } else if (inPort.DataType == Int64DataType.Instance) {
                // Values above 2^53 can lose precision; for example, 2^53 + 1 becomes 2^53.
                var result = Convert.ToDouble((long) inPort.CurrentValue);
                outPort.SetValueFromOwner(this, result);
            } else if (inPort.DataType == StringDataType.Instance) {
                // Unlike the Int64 path, text is parsed with the culture field, so "1,5" under a
                // culture with a comma decimal separator gives 1.5. Null text gives 0, and invalid
                // text throws FormatException.
                var result = Convert.ToDouble((string) inPort.CurrentValue, _currentCulture);
                outPort.SetValueFromOwner(this, result);
            } else if (inPort.DataType == ObjectDataType.Instance && inPort.CurrentValue is DateTime) {
                // Integer division first, so the double holds whole milliseconds.
                var result = Convert.ToDouble(((DateTime) inPort.CurrentValue).Ticks / 10000);
                outPort.SetValueFromOwner(this, result);
            } else if (inPort.DataType == ObjectDataType.Instance && inPort.CurrentValue is HdrIntensity) {
                // Only the intensity, not the alpha, is written with the invariant culture and
                // parsed back, so the double holds the value as written (0.1f gives 0.1).
                var result = ((HdrIntensity) inPort.CurrentValue).I.ToString(CultureInfo.InvariantCulture);
                var resultDouble = Convert.ToDouble(result, CultureInfo.InvariantCulture);
                outPort.SetValueFromOwner(this, resultDouble);
            }
        }
    }
}
