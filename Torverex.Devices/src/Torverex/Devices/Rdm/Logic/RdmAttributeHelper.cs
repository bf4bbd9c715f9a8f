using System;
using System.Collections.Generic;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// Stores parameter values of a topology element: one element per parameter key holding the
    /// value attribute (under the same key), its access class and, where known, its range, prefix
    /// and unit.
    /// </summary>
    internal static class RdmAttributeHelper
    {
        #region Public Methods

        /// <summary>
        /// Stores a value of a well-known parameter. The attribute type follows the value type
        /// (bool, byte, ushort, uint, string); other types are not stored.
        /// </summary>
        /// <returns>The parameter element, or null when the element or the value type is not usable.</returns>
        public static RdmElement SaveAttribute<T>(
            RdmTopologyElement element,
            RdmAccessibilityClass accessibilityClass,
            T value,
            DateTime lastChange,
            string key,
            RdmParameterPriority priority,
            IComparable min = null,
            IComparable max = null,
            RdmSensorPrefix prefix = RdmSensorPrefix.None,
            RdmSensorUnit unit = RdmSensorUnit.None,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<T>> linkedAttributes = null)
        {
            if (element == null || string.IsNullOrEmpty(key))
            {
                return null;
            }

            var parameterElement = GetOrCreateElement(element, key, lastChange, priority);
            var attribute = CreateValueAttribute(key, element.RdmRunTimeModel, parameterElement, value, lastChange, hiddenElement, linkedAttributes);
            if (attribute == null)
            {
                return null;
            }

            parameterElement.AddAttribute(attribute);
            AddDescription(parameterElement, accessibilityClass, lastChange, min, max, prefix, unit);
            element.AddElement(parameterElement);
            return parameterElement;
        }

        /// <summary>
        /// Creates (or reuses) the element of a manufacturer-specific parameter value; the caller
        /// adds the value attributes to it.
        /// </summary>
        /// <param name="prefix">The sensor prefix value, or a negative value when there is none.</param>
        public static RdmElement SaveManufacturerSpecificAttribute(
            RdmTopologyElement element,
            RdmAccessibilityClass accessibilityClass,
            DateTime lastChange,
            string key,
            RdmParameterPriority priority,
            IComparable min,
            IComparable max,
            int prefix)
        {
            var parameterElement = GetOrCreateElement(element, key, lastChange, priority);
            var sensorPrefix = prefix < 0 ? RdmSensorPrefix.None : (RdmSensorPrefix)prefix;
            AddDescription(parameterElement, accessibilityClass, lastChange, min, max, sensorPrefix, RdmSensorUnit.None);
            element.AddElement(parameterElement);
            return parameterElement;
        }

        /// <summary>
        /// Stores the RECORD_SENSORS command of a device.
        /// </summary>
        public static void SaveRecordSensorsCommand(RdmTopologyElement element, DateTime lastChange, RdmParameterPriority priority)
        {
            var parameterElement = GetOrCreateElement(element, RdmStaticDefs.RecordSensors, lastChange, priority);
            parameterElement.AddAttribute(new RdmRecordSensorEventAttribute(RdmStaticDefs.RecordSensors, element.RdmRunTimeModel, parameterElement, lastChange));
            AddDescription(parameterElement, RdmAccessibilityClass.Set, lastChange, null, null, RdmSensorPrefix.None, RdmSensorUnit.None);
            element.AddElement(parameterElement);
        }

        /// <summary>
        /// Stores the RESET_DEVICE command of a device.
        /// </summary>
        public static void SaveResetDeviceCommand(RdmTopologyElement element, DateTime lastChange, RdmParameterPriority priority)
        {
            var parameterElement = GetOrCreateElement(element, RdmStaticDefs.ResetDevice, lastChange, priority);
            parameterElement.AddAttribute(new RdmResetDeviceEventAttribute(RdmStaticDefs.ResetDevice, element.RdmRunTimeModel, parameterElement, lastChange));
            AddDescription(parameterElement, RdmAccessibilityClass.Set, lastChange, null, null, RdmSensorPrefix.None, RdmSensorUnit.None);
            element.AddElement(parameterElement);
        }

        /// <summary>
        /// Stores the CAPTURE_PRESET command of a device.
        /// </summary>
        public static void SaveCapturePresetCommand(RdmTopologyElement element, DateTime lastChange, RdmParameterPriority priority)
        {
            var parameterElement = GetOrCreateElement(element, RdmStaticDefs.CapturePreset, lastChange, priority);
            parameterElement.AddAttribute(new RdmCapturePresetEventAttribute(RdmStaticDefs.CapturePreset, element.RdmRunTimeModel, parameterElement, lastChange));
            AddDescription(parameterElement, RdmAccessibilityClass.Set, lastChange, null, null, RdmSensorPrefix.None, RdmSensorUnit.None);
            element.AddElement(parameterElement);
        }

        /// <summary>
        /// Stores a SET-only parameter without data under the given key.
        /// </summary>
        public static void SaveSetCommand(RdmTopologyElement element, DateTime lastChange, string key, RdmParameterPriority priority)
        {
            var parameterElement = GetOrCreateElement(element, key, lastChange, priority);
            parameterElement.AddAttribute(new RdmSetEventAttribute(key, element.RdmRunTimeModel, parameterElement, lastChange));
            AddDescription(parameterElement, RdmAccessibilityClass.Set, lastChange, null, null, RdmSensorPrefix.None, RdmSensorUnit.None);
            element.AddElement(parameterElement);
        }

        #endregion

        #region Private Methods

        private static RdmElement GetOrCreateElement(RdmTopologyElement element, string key, DateTime lastChange, RdmParameterPriority priority)
        {
            return element.GetElement(key) ?? new RdmElement(lastChange, key, priority, element.RdmRunTimeModel, element);
        }

        private static void AddDescription(RdmElement parameterElement, RdmAccessibilityClass accessibilityClass, DateTime lastChange, IComparable min, IComparable max, RdmSensorPrefix prefix, RdmSensorUnit unit)
        {
            var model = parameterElement.RdmRunTimeModel;
            parameterElement.AddAttribute(new RdmAccessibilityClassAttribute(RdmStaticDefs.AccessibilityClassKey, model, parameterElement, accessibilityClass, lastChange));

            // Min and max are stored only as a pair.
            if (min != null && max != null)
            {
                parameterElement.AddAttribute(new RdmComparableAttribute(RdmStaticDefs.Min, model, parameterElement, min, lastChange));
                parameterElement.AddAttribute(new RdmComparableAttribute(RdmStaticDefs.Max, model, parameterElement, max, lastChange));
            }

            if (prefix != RdmSensorPrefix.None)
            {
                parameterElement.AddAttribute(new RdmPrefixAttribute(RdmStaticDefs.Prefix, model, parameterElement, prefix, lastChange));
            }

            if (unit != RdmSensorUnit.None)
            {
                parameterElement.AddAttribute(new RdmSensorUnitAttribute(RdmStaticDefs.Unit, model, parameterElement, unit, lastChange));
            }
        }

        private static RdmAttributeBase CreateValueAttribute<T>(string key, IRdmRunTimeModel model, RdmElement parent, T value, DateTime lastChange, bool hiddenElement, IEnumerable<RdmAttribute<T>> linkedAttributes)
        {
            object boxedValue = value;
            object linked = linkedAttributes;
            switch (boxedValue)
            {
                case bool boolValue:
                    return new RdmBoolAttribute(key, model, parent, boolValue, lastChange, hiddenElement, (IEnumerable<RdmAttribute<bool>>)linked);
                case byte byteValue:
                    return new RdmByteAttribute(key, model, parent, byteValue, lastChange, hiddenElement, (IEnumerable<RdmAttribute<byte>>)linked);
                case ushort ushortValue:
                    return new RdmUInt16Attribute(key, model, parent, ushortValue, lastChange, hiddenElement, (IEnumerable<RdmAttribute<ushort>>)linked);
                case uint uintValue:
                    return new RdmUInt32Attribute(key, model, parent, uintValue, lastChange, hiddenElement, (IEnumerable<RdmAttribute<uint>>)linked);
                case string stringValue:
                    return new RdmStringAttribute(key, model, parent, stringValue, lastChange, hiddenElement, (IEnumerable<RdmAttribute<string>>)linked);
                default:
                    return null;
            }
        }

        #endregion
    }
}
