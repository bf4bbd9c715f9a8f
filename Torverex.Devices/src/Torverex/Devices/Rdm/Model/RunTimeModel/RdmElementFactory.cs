/*
 * Builds or updates RdmElement entries under an RdmTopologyElement, one per parameter identifier,
 * and fills them with attributes that describe the parameter. Every method looks up an existing
 * element by identifier or creates one, adds a CommandClass attribute and type-specific metadata,
 * then adds the value or event attribute, and registers the element with the parent through
 * AddElement. The numeric variants share CreateRdmNumberElement, which adds DataType, Min, Max,
 * Unit and Prefix and registers the element before the caller adds the value. A null parent makes
 * the returning methods yield null and the void methods do nothing.
 */
#region

using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using System;
using System.Collections.Generic;

#endregion


namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
    internal sealed class RdmElementFactory
    {
        /// <summary>
        /// Creates the UnsignedWord element through CreateRdmNumberElement, then adds the ushort
        /// value attribute under the same identifier as the element.
        /// </summary>
        public static RdmElement SaveUInt16Attribute(RdmTopologyElement parentTopologyElement, RdmAccessibilityClass commandClass, ushort value, DateTime lastUpdate, string identifier, RdmParameterPriority priority, IComparable min, IComparable max, RdmSensorPrefix prefix, RdmSensorUnit unit, bool hiddenElement = false, IEnumerable<RdmUInt16Attribute> linkedAttribute = null)
        {
            var element = CreateRdmNumberElement(parentTopologyElement, RdmDataType.UnsignedWord, commandClass, lastUpdate, identifier, priority, min, max, prefix, unit);
            // The null-conditional call skips both the attribute construction and the evaluation
            // of its arguments when the parent was null, so parentTopologyElement.RdmRunTimeModel
            // is never read in that case. The value attribute is stamped with DateTime.Now;
            // lastUpdate only reaches a newly created element.
            element?.AddAttribute(new RdmUInt16Attribute(identifier, parentTopologyElement.RdmRunTimeModel, element, value, DateTime.Now, hiddenElement, linkedAttribute));
            return element;
        }

        /// <summary>
        /// Same sequence as SaveUInt16Attribute, with UnsignedDword and a uint value attribute.
        /// </summary>
        public static RdmElement SaveUInt32Attribute(RdmTopologyElement parentTopologyElement, RdmAccessibilityClass commandClass, uint value, DateTime lastUpdate, string identifier, RdmParameterPriority priority, IComparable min, IComparable max, RdmSensorPrefix prefix, RdmSensorUnit unit, bool hiddenElement = false, IEnumerable<RdmUInt32Attribute> linkedAttribute = null)
        {
            var element = CreateRdmNumberElement(parentTopologyElement, RdmDataType.UnsignedDword, commandClass, lastUpdate, identifier, priority, min, max, prefix, unit);
            element?.AddAttribute(new RdmUInt32Attribute(identifier, parentTopologyElement.RdmRunTimeModel, element, value, DateTime.Now, hiddenElement, linkedAttribute));
            return element;
        }

        /// <summary>
        /// Same sequence again, with UnsignedByte and an RdmByteAttribute.
        /// </summary>
        public static RdmElement SaveUInt8Attribute(RdmTopologyElement parentTopologyElement, RdmAccessibilityClass commandClass, byte value, DateTime lastUpdate, string identifier, RdmParameterPriority priority, IComparable min, IComparable max, RdmSensorPrefix prefix, RdmSensorUnit unit, bool hiddenElement = false, IEnumerable<RdmByteAttribute> linkedAttribute = null)
        {
            var element = CreateRdmNumberElement(parentTopologyElement, RdmDataType.UnsignedByte, commandClass, lastUpdate, identifier, priority, min, max, prefix, unit);
            element?.AddAttribute(new RdmByteAttribute(identifier, parentTopologyElement.RdmRunTimeModel, element, value, DateTime.Now, hiddenElement, linkedAttribute));
            return element;
        }

        /// <summary>
        /// Forwards every argument to the list overload, with null for the extra attributes.
        /// </summary>
        public static RdmElement SaveCustomAttribute(RdmTopologyElement parentTopologyElement, RdmAccessibilityClass commandClass, DateTime lastUpdate, string identifier, RdmParameterPriority priority, IComparable min, IComparable max, int pdlSize = -1)
        {
            return SaveCustomAttribute(parentTopologyElement, commandClass, null, lastUpdate, identifier, priority, min, max, pdlSize);
        }

        /// <summary>
        /// Unlike the numeric path, this adds no DataType, Unit or Prefix attributes, and Min and
        /// Max are created without the trailing true that CreateRdmNumberElement passes.
        /// </summary>
        public static RdmElement SaveCustomAttribute(RdmTopologyElement parentTopologyElement, RdmAccessibilityClass commandClass, List<RdmAttributeBase> values, DateTime lastUpdate, string identifier, RdmParameterPriority priority, IComparable min, IComparable max, int pdlSize = -1)
        {
            if (parentTopologyElement != null)
            {
                // An element already found under identifier is reused, and its lastUpdate and
                // priority are not changed here; only a newly created element takes the lastUpdate
                // and priority given to this call.
                var element = parentTopologyElement.GetElement(identifier) ?? new RdmElement(lastUpdate, identifier, priority, parentTopologyElement.RdmRunTimeModel, parentTopologyElement);

                element.AddAttribute(new RdmAccessibilityClassAttribute("CommandClass", parentTopologyElement.RdmRunTimeModel, element, commandClass, DateTime.Now));

                element.AddAttribute(new RdmComparableAttribute("Min", parentTopologyElement.RdmRunTimeModel, element, min, DateTime.Now));
                element.AddAttribute(new RdmComparableAttribute("Max", parentTopologyElement.RdmRunTimeModel, element, max, DateTime.Now));

                // Only lengths 1 to 255 are stored, because the value must fit a byte. The default
                // -1 and 0 add nothing, and 300 is skipped instead of making Convert.ToByte throw
                // OverflowException.
                if (pdlSize > 0 && pdlSize <= 255)
                {
                    element.AddAttribute(new RdmByteAttribute("PackageDataLength", parentTopologyElement.RdmRunTimeModel, element, Convert.ToByte(pdlSize), DateTime.Now));
                }

                // The caller's extra attributes are added last, after all the metadata.
                element.AddAttribute(values);

                // Registration comes after every attribute is attached, and it happens for a
                // reused element as well as for a new one.
                parentTopologyElement.AddElement(element);

                return element;
            }
            return null;
        }

        /// <summary>
        /// Adds DataType Ascii, the command class and a string value attribute; it returns nothing,
        /// so a caller cannot tell whether a null parent skipped the work.
        /// </summary>
        public static void SaveAsciiAttribute(RdmTopologyElement parentTopologyElement, RdmAccessibilityClass commandClass, string value, DateTime lastUpdate, string identifier,
                                              RdmParameterPriority priority)
        {
            if (parentTopologyElement != null)
            {
                var element = parentTopologyElement.GetElement(identifier) ?? new RdmElement(lastUpdate, identifier, priority, parentTopologyElement.RdmRunTimeModel, parentTopologyElement);

                element.AddAttribute(new RdmDataTypeAttribute("DataType", parentTopologyElement.RdmRunTimeModel, element, RdmDataType.Ascii, DateTime.Now));
                element.AddAttribute(new RdmAccessibilityClassAttribute("CommandClass", parentTopologyElement.RdmRunTimeModel, element, commandClass, DateTime.Now));
                element.AddAttribute(new RdmStringAttribute(identifier, parentTopologyElement.RdmRunTimeModel, element, value, DateTime.Now));

                parentTopologyElement.AddElement(element);
            }
        }

        /// <summary>
        /// Adds no DataType attribute, only the command class and the bool value.
        /// </summary>
        public static void SaveBoolAttribute(RdmTopologyElement parentTopologyElement, RdmAccessibilityClass commandClass, bool value, DateTime lastUpdate, string identifier,
                                             RdmParameterPriority priority)
        {
            if (parentTopologyElement != null)
            {
                var element = parentTopologyElement.GetElement(identifier) ?? new RdmElement(lastUpdate, identifier, priority, parentTopologyElement.RdmRunTimeModel, parentTopologyElement);

                element.AddAttribute(new RdmAccessibilityClassAttribute("CommandClass", parentTopologyElement.RdmRunTimeModel, element, commandClass, DateTime.Now));
                element.AddAttribute(new RdmBoolAttribute(identifier, parentTopologyElement.RdmRunTimeModel, element, value, DateTime.Now));

                parentTopologyElement.AddElement(element);
            }
        }

        /// <summary>
        /// For parameters that only accept Set, CommandClass is fixed to Set and the element
        /// carries an event attribute instead of a value.
        /// </summary>
        public static void SaveWriteOnlyEventAttribute(RdmTopologyElement parentTopologyElement, DateTime lastUpdate, string identifier, RdmParameterPriority priority)
        {
            if (parentTopologyElement != null)
            {
                var element = parentTopologyElement.GetElement(identifier) ?? new RdmElement(lastUpdate, identifier, priority, parentTopologyElement.RdmRunTimeModel, parentTopologyElement);

                element.AddAttribute(new RdmAccessibilityClassAttribute("CommandClass", parentTopologyElement.RdmRunTimeModel, element, RdmAccessibilityClass.Set, DateTime.Now));
                element.AddAttribute(new RdmSetEventAttribute(identifier, parentTopologyElement.RdmRunTimeModel, element, DateTime.Now));

                parentTopologyElement.AddElement(element);
            }
        }

        public static void SaveRecordSensorsEventAttribute(RdmTopologyElement parentTopologyElement, DateTime lastUpdate, RdmParameterPriority priority)
        {
            if (parentTopologyElement != null)
            {
                // The identifier is derived from the parameter id, so callers pass none and every
                // call targets the same element under a given parent.
                var identifier = RdmStaticDefs.GetIdentifierByPid(RdmParameterId.RecordSensors);

                var element = parentTopologyElement.GetElement(identifier) ?? new RdmElement(lastUpdate, identifier, priority, parentTopologyElement.RdmRunTimeModel, parentTopologyElement);

                element.AddAttribute(new RdmAccessibilityClassAttribute("CommandClass", parentTopologyElement.RdmRunTimeModel, element, RdmAccessibilityClass.Set, DateTime.Now));
                element.AddAttribute(new RdmRecordSensorEventAttribute(identifier, parentTopologyElement.RdmRunTimeModel, element, DateTime.Now));

                parentTopologyElement.AddElement(element);
            }
        }

        /// <summary>
        /// Same pattern as SaveRecordSensorsEventAttribute, for the capture preset parameter id and
        /// its event attribute.
        /// </summary>
        public static void SaveCapturePresetEventAttribute(RdmTopologyElement parentTopologyElement, DateTime lastUpdate, RdmParameterPriority priority)
        {
            if (parentTopologyElement != null)
            {
                var identifier = RdmStaticDefs.GetIdentifierByPid(RdmParameterId.CapturePreset);

                var element = parentTopologyElement.GetElement(identifier) ?? new RdmElement(lastUpdate, identifier, priority, parentTopologyElement.RdmRunTimeModel, parentTopologyElement);

                element.AddAttribute(new RdmAccessibilityClassAttribute("CommandClass", parentTopologyElement.RdmRunTimeModel, element, RdmAccessibilityClass.Set, DateTime.Now));
                element.AddAttribute(new RdmCapturePresetEventAttribute(identifier, parentTopologyElement.RdmRunTimeModel, element, DateTime.Now));

                parentTopologyElement.AddElement(element);
            }
        }

        /// <summary>
        /// Same pattern again, for the reset device parameter id and its event attribute.
        /// </summary>
        public static void SaveResetDeviceEventAttribute(RdmTopologyElement parentTopologyElement, DateTime lastUpdate, RdmParameterPriority priority)
        {
            if (parentTopologyElement != null)
            {
                var identifier = RdmStaticDefs.GetIdentifierByPid(RdmParameterId.ResetDevice);

                var element = parentTopologyElement.GetElement(identifier) ?? new RdmElement(lastUpdate, identifier, priority, parentTopologyElement.RdmRunTimeModel, parentTopologyElement);

                element.AddAttribute(new RdmAccessibilityClassAttribute("CommandClass", parentTopologyElement.RdmRunTimeModel, element, RdmAccessibilityClass.Set, DateTime.Now));
                element.AddAttribute(new RdmResetDeviceEventAttribute(identifier, parentTopologyElement.RdmRunTimeModel, element, DateTime.Now));

                parentTopologyElement.AddElement(element);
            }
        }

        /// <summary>
        /// Shared by the three numeric Save methods. It returns null for a null parent so that they
        /// can chain with the null-conditional operator.
        /// </summary>
        private static RdmElement CreateRdmNumberElement(RdmTopologyElement parentTopologyElement, RdmDataType dataType, RdmAccessibilityClass commandClass, 
            DateTime lastUpdate, string identifier, RdmParameterPriority priority, IComparable min, IComparable max, RdmSensorPrefix prefix, RdmSensorUnit unit)
        {
            if (parentTopologyElement == null)
            {
                return null;
            }

            var element = parentTopologyElement.GetElement(identifier) ?? new RdmElement(lastUpdate, identifier, priority, parentTopologyElement.RdmRunTimeModel, parentTopologyElement);

            element.AddAttribute(new RdmDataTypeAttribute("DataType", parentTopologyElement.RdmRunTimeModel, element, dataType, DateTime.Now));

            element.AddAttribute(new RdmAccessibilityClassAttribute("CommandClass", parentTopologyElement.RdmRunTimeModel, element, commandClass, DateTime.Now));

            // Min, Max, Unit and Prefix all get a trailing true, unlike the Min and Max that
            // SaveCustomAttribute adds.
            element.AddAttribute(new RdmComparableAttribute("Min", parentTopologyElement.RdmRunTimeModel, element, min, DateTime.Now, true));
            element.AddAttribute(new RdmComparableAttribute("Max", parentTopologyElement.RdmRunTimeModel, element, max, DateTime.Now, true));

            element.AddAttribute(new RdmSensorUnitAttribute("Unit", parentTopologyElement.RdmRunTimeModel, element, unit, DateTime.Now, true));
            element.AddAttribute(new RdmPrefixAttribute("Prefix", parentTopologyElement.RdmRunTimeModel, element, prefix, DateTime.Now, true));

            // The element is registered here, so the parent already holds it when the caller
            // attaches the value attribute afterwards.
            parentTopologyElement.AddElement(element);

            return element;
        }
    }
}
