/*
 * Maps a model attribute to the command task that reads or writes its RDM parameter. The public
 * CreateCommandTask resolves the parameter ID from the attribute's or its parent's identifier. It
 * then checks that the device's DeviceInfo element lists that parameter and hands off to the
 * private overload. The private overload finds the sub-device identifier and picks the well-known
 * or manufacturer-specific builder, and each builder chooses the task type from the attribute's
 * value type. Any failure, including a failed cast deep in a builder, ends as null from the public
 * method.
 */
using Torverex.Devices.Abstract.Rdm.Internal.Client.Commands;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using System;
using System.Collections;
using System.Linq;

namespace Torverex.Devices.Abstract.Rdm.Internal.Client.Convenience
{
    internal static class RdmConvenienceMethodFactory
    {
        /// <summary>
        /// Returns null when the parameter cannot be resolved, when DeviceInfo is absent or lacks
        /// the parameter, when no builder matches, or when anything throws. Only null arguments
        /// throw.
        /// </summary>
        public static RdmCommandTask CreateCommandTask(RdmAttributeBase attribute, RdmPortContext context)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException("attribute");
            }
            if (context == null)
            {
                throw new ArgumentNullException("Context");
            }
            try
            {
                RdmParameterId? rdmParameterIdByIdentifier = RdmStaticDefs.GetRdmParameterIdByIdentifier(attribute.Identifier);
                // Well-known IDs are tried first, on the attribute's identifier and then on its
                // parent's.
                RdmParameterId? wellKnownParameterId = rdmParameterIdByIdentifier ?? RdmStaticDefs.GetRdmParameterIdByIdentifier(attribute.Parent.Identifier);
                RdmParameterId? rdmParameterId;
                if (!wellKnownParameterId.HasValue)
                {
                    // The manufacturer-specific lookup runs only when both well-known lookups
                    // fail, again trying the attribute first and then its parent.
                    rdmParameterId = RdmStaticDefs.GetRdmParameterIdByManufacturerSpecificIdentifier(attribute.Identifier) ?? RdmStaticDefs.GetRdmParameterIdByManufacturerSpecificIdentifier(attribute.Parent.Identifier);
                }
                else
                {
                    rdmParameterId = wellKnownParameterId;
                }
                // Attribute.Parent.Parent is the same element whose Id later yields the sub-device
                // identifier; a missing parent throws here and ends as null.
                RdmElement element = attribute.Parent.Parent.GetElement("DeviceInfo");
                if (element != null && rdmParameterId.HasValue)
                {
                    string key = RdmStaticDefs.GetIdentifierByRdmParameterId(rdmParameterId.Value);
                    // The parameter ID is mapped back to its identifier key; a device whose
                    // DeviceInfo has no attribute under that key gets no task.
                    if (element.GetAttribute(key) != null)
                    {
                        return CreateCommandTask(rdmParameterId.Value, attribute, context);
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private static RdmCommandTask CreateCommandTask(RdmParameterId parameterId, RdmAttributeBase attribute, RdmPortContext context)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException("attribute");
            }
            if (context == null)
            {
                throw new ArgumentNullException("Context");
            }
            RdmIdentifier subDeviceIdentifier;
            // Without a port ID and a fixture identifier no task can be addressed, so null is
            // returned.
            if (attribute.GetSubDeviceIdentifier(out subDeviceIdentifier))
            {
                RdmParameterId parameterId2 = parameterId;
                if (parameterId2.IsWellKnownRdmParameterId())
                {
                    return CreateWellKnownCommandTask(parameterId, attribute, subDeviceIdentifier, context);
                }
                RdmParameterId parameterId3 = parameterId;
                // An ID that is neither well-known nor manufacturer-specific falls through to
                // null.
                if (parameterId3.IsManufacturerSpecificParameterId())
                {
                    return CreateManufacturerSpecificCommandTask(parameterId, attribute, subDeviceIdentifier, context);
                }
            }
            return null;
        }

        private static RdmCommandTask CreateManufacturerSpecificCommandTask(RdmParameterId parameterId, RdmAttributeBase attribute, RdmIdentifier subDeviceIdentifier, RdmPortContext context)
        {
            // Collects sibling attributes whose names begin with Label. At least one is required,
            // or no task is built, even for value types that do not use them.
            RdmAttributeBase[] array = attribute.Parent.GetAttributesByPrefix("Label")?.ToArray();
            RdmAttribute<byte> rdmAttribute = attribute.Parent.GetAttribute("DeviceModel") as RdmAttribute<byte>;
            Type valueType = attribute.GetValueType();
            if (array != null && array.Length != 0)
            {
                if (valueType == typeof(byte))
                {
                    // Numeric types send the values of every Label attribute, not the attribute's
                    // own value. Each Label is cast to RdmAttribute of the attribute's value type,
                    // so a Label of another type throws and the public method returns null.
                    // Example: two ushort Label attributes holding 10 and 20 give a ReadEntry16
                    // task carrying 10 and 20.
                    return new RdmCommandTaskReadEntry8(subDeviceIdentifier, context, parameterId, Array.ConvertAll(array, (RdmAttributeBase a) => ((RdmAttribute<byte>)a).Value));
                }
                if (valueType == typeof(sbyte))
                {
                    return new RdmCommandTaskReadEntry8(subDeviceIdentifier, context, parameterId, Array.ConvertAll(array, (RdmAttributeBase a) => ((RdmAttribute<sbyte>)a).Value));
                }
                if (valueType == typeof(short))
                {
                    return new RdmCommandTaskReadEntry16(subDeviceIdentifier, context, parameterId, Array.ConvertAll(array, (RdmAttributeBase a) => ((RdmAttribute<short>)a).Value));
                }
                if (valueType == typeof(ushort))
                {
                    return new RdmCommandTaskReadEntry16(subDeviceIdentifier, context, parameterId, Array.ConvertAll(array, (RdmAttributeBase a) => ((RdmAttribute<ushort>)a).Value));
                }
                if (valueType == typeof(int))
                {
                    return new RdmCommandTaskReadEntry32(subDeviceIdentifier, context, parameterId, Array.ConvertAll(array, (RdmAttributeBase a) => ((RdmAttribute<int>)a).Value));
                }
                if (valueType == typeof(uint))
                {
                    return new RdmCommandTaskReadEntry32(subDeviceIdentifier, context, parameterId, Array.ConvertAll(array, (RdmAttributeBase a) => ((RdmAttribute<uint>)a).Value));
                }
                if (valueType == typeof(string))
                {
                    // The personality ID is the DeviceModel byte when that sibling exists as
                    // RdmAttribute<byte>; otherwise it is -1.
                    int personalityId2 = ((rdmAttribute == null) ? (-1) : rdmAttribute.Value);
                    return new RdmCommandTaskReadString(subDeviceIdentifier, context, parameterId, ((RdmAttribute<string>)attribute).Value, personalityId2);
                }
                if (valueType == typeof(BitArray))
                {
                    // BitArray and set-event attributes use the attribute itself and ignore the
                    // Label values.
                    return new RdmCommandTaskWriteBitArray(subDeviceIdentifier, context, parameterId, ((RdmAttribute<BitArray>)attribute).Value);
                }
                if (valueType == typeof(RdmSetEventAttribute))
                {
                    return new RdmCommandTaskTriggerSet(subDeviceIdentifier, context, parameterId);
                }
            }
            return null;
        }

        private static RdmCommandTask CreateWellKnownCommandTask(RdmParameterId parameterId, RdmAttributeBase attribute, RdmIdentifier subDeviceIdentifier, RdmPortContext context)
        {
            // Checks run in order and the first match wins; a value type that matches none gives
            // null.
            Type valueType = attribute.GetValueType();
            if (valueType == typeof(byte))
            {
                return new RdmCommandTaskReadEntry8(subDeviceIdentifier, context, parameterId, ((RdmAttribute<byte>)attribute).Value);
            }
            if (valueType == typeof(sbyte))
            {
                return new RdmCommandTaskReadEntry8(subDeviceIdentifier, context, parameterId, ((RdmAttribute<sbyte>)attribute).Value);
            }
            if (valueType == typeof(short))
            {
                return new RdmCommandTaskReadEntry16(subDeviceIdentifier, context, parameterId, ((RdmAttribute<short>)attribute).Value);
            }
            if (valueType == typeof(ushort))
            {
                return new RdmCommandTaskReadEntry16(subDeviceIdentifier, context, parameterId, ((RdmAttribute<ushort>)attribute).Value);
            }
            if (valueType == typeof(int))
            {
                return new RdmCommandTaskReadEntry32(subDeviceIdentifier, context, parameterId, ((RdmAttribute<int>)attribute).Value);
            }
            if (valueType == typeof(uint))
            {
                return new RdmCommandTaskReadEntry32(subDeviceIdentifier, context, parameterId, ((RdmAttribute<uint>)attribute).Value);
            }
            if (valueType == typeof(string))
            {
                return new RdmCommandTaskReadString(subDeviceIdentifier, context, parameterId, ((RdmAttribute<string>)attribute).Value);
            }
            if (valueType == typeof(DateTime))
            {
                return new RdmCommandTaskReadDateTime(subDeviceIdentifier, context, parameterId, ((RdmAttribute<DateTime>)attribute).Value);
            }
            if (valueType == typeof(BitArray))
            {
                return new RdmCommandTaskWriteBitArray(subDeviceIdentifier, context, parameterId, ((RdmAttribute<BitArray>)attribute).Value);
            }
            if (valueType == typeof(RdmSetEventAttribute))
            {
                return new RdmCommandTaskTriggerSet(subDeviceIdentifier, context, parameterId);
            }
            if (valueType == typeof(RdmRecordSensorEventAttribute))
            {
                // Sensor-record events send only the recorded sensor index, as an 8-bit entry.
                return new RdmCommandTaskReadEntry8(subDeviceIdentifier, context, parameterId, ((RdmRecordSensorEventAttribute)attribute).RecordedSensorIndex);
            }
            if (valueType == typeof(RdmPerformSelfTestStateAttribute))
            {
                return new RdmCommandTaskReadEntry8(subDeviceIdentifier, context, parameterId, ((RdmPerformSelfTestStateAttribute)attribute).TestId);
            }
            // Comms status is sent as a SET with no payload, carrying no value.
            if (valueType == typeof(RdmCommsStatus))
            {
                return new RdmCommandTaskTriggerSet(subDeviceIdentifier, context, parameterId);
            }
            if (valueType == typeof(RdmCapturePreset))
            {
                // These casts assume the attribute is the matching event attribute type; a
                // mismatch throws and the public method returns null.
                return new RdmCommandTaskRecordGeneric<RdmCapturePreset>(subDeviceIdentifier, context, parameterId, ((RdmCapturePresetEventAttribute)attribute).Value);
            }
            if (valueType == typeof(RdmPresetPlayback))
            {
                return new RdmCommandTaskRecordGeneric<RdmPresetPlayback>(subDeviceIdentifier, context, parameterId, ((RdmPresetPlaybackEventAttribute)attribute).Value);
            }
            // bool maps only for FactoryDefaults, as a SET with no payload; a bool attribute for
            // any other parameter gives null.
            if (valueType == typeof(bool) && parameterId == RdmParameterId.FactoryDefaults)
            {
                return new RdmCommandTaskTriggerSet(subDeviceIdentifier, context, parameterId);
            }
            if (valueType == typeof(RdmLockState))
            {
                return new RdmCommandTaskRecordGeneric<RdmLockState>(subDeviceIdentifier, context, parameterId, ((RdmLockStateEventAttribute)attribute).Value);
            }
            if (valueType == typeof(RdmResetDeviceEventAttribute))
            {
                // The reset type is narrowed to a byte for the payload.
                return new RdmCommandTaskReadEntry8(subDeviceIdentifier, context, parameterId, (byte)((RdmResetDeviceEventAttribute)attribute).ResetType);
            }
            return null;
        }

        private static bool GetSubDeviceIdentifier(this RdmAttributeBase attribute, out RdmIdentifier identifier)
        {
            // Empty is assigned first so the out value is defined on every false return.
            identifier = RdmIdentifier.Empty;
            if (attribute == null)
            {
                return false;
            }
            RdmModelElementId id = attribute.Parent.Parent.Id;
            if (!id.PortId.HasValue)
            {
                return false;
            }
            // Converting the element ID to a fixture identifier can fail even when a port ID is
            // present; that also returns false.
            RdmIdentifier? fixtureIdentifier = RdmModelExtensions.ToFixtureIdentifier(id);
            if (!fixtureIdentifier.HasValue)
            {
                return false;
            }
            identifier = fixtureIdentifier.Value;
            return true;
        }
    }
}
