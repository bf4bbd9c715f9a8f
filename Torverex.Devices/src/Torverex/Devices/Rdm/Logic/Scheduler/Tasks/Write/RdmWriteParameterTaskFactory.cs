/*
 * Turns an attribute of the device model into a scheduler write task, or null when no write
 * applies. The public entry first finds a parameter id from the attribute's or its parent's
 * identifier, then checks that the device element two levels up lists that id among its supported
 * parameters. It then derives the device identifier from that element's id and picks a task class
 * by the attribute's value type. Standard ids map the attribute's own value to a task.
 * Manufacturer-specific ids gather the parent's "Value" attributes into an array. Any exception on
 * this path makes the public method return null.
 */
using System;
using System.Collections;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Write
{
    internal static class RdmWriteParameterTaskFactory
    {
        /// <summary>
        /// Returns null rather than throwing for every failure after the two argument checks.
        /// </summary>
        public static RdmDeviceSchedulerTaskBase CreateTaskFromRdmAttribute(RdmAttributeBase attribute,
            RdmPortDevice portDevice)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException(nameof(attribute));
            }

            if (portDevice == null)
            {
                throw new ArgumentNullException(nameof(portDevice));
            }

            // The standard lookups on the attribute and its parent are tried before either
            // manufacturer-specific lookup; the first non-null result wins.
            try
            {
                // Try and get the parameter ID from the attribute or from its parent
                var pid = RdmStaticDefs.GetRdmParameterIdByIdentifier(attribute.Identifier) ??
                          RdmStaticDefs.GetRdmParameterIdByIdentifier(attribute.Parent.Identifier) ??
                          RdmStaticDefs.GetRdmParameterIdByManufacturerSpecificIdentifier(attribute.Identifier) ??
                          RdmStaticDefs.GetRdmParameterIdByManufacturerSpecificIdentifier(attribute.Parent.Identifier);

                // The supported-parameters element sits on the grandparent; without it, or without
                // a pid, no task is made.
                var supportedAttribute = attribute.Parent.Parent.GetElement(RdmStaticDefs.SupportedParametersPrefix);
                if (supportedAttribute != null && pid != null)
                {
                    var supportedIdentifier = RdmStaticDefs.GetSupportedParameterIdentifierByPid(pid.Value);
                    // A task is created only when that element holds an attribute for this pid's
                    // supported identifier.
                    if (supportedAttribute.GetAttribute(supportedIdentifier) != null)
                    {
                        // write is supported create task
                        return CreateTaskFromParameterId(pid.Value, attribute, portDevice);
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Returns null when no device identifier can be derived or when the pid is neither
        /// well-known nor manufacturer-specific.
        /// </summary>
        private static RdmDeviceSchedulerTaskBase CreateTaskFromParameterId(RdmParameterId pid,
            RdmAttributeBase attribute, RdmPortDevice portDevice)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException(nameof(attribute));
            }

            if (portDevice == null)
            {
                throw new ArgumentNullException(nameof(portDevice));
            }

            if (GetDeviceIdentifierFromAttribute(attribute, out var identifier))
            {
                if (pid.IsWellKnownRdmParameterId())
                {
                    return CreateTaskFromStandardParameterId(pid, attribute, identifier, portDevice);
                }

                if (pid.IsManufacturerSpecificParameterId())
                {
                    return CreateTaskFromManufacturerSpecificParameterId(pid, attribute, identifier, portDevice);
                }
            }

            return null;
        }

        private static RdmDeviceSchedulerTaskBase CreateTaskFromManufacturerSpecificParameterId(RdmParameterId pid,
            RdmAttributeBase attribute, RdmIdentifier identifier, RdmPortDevice portDevice)
        {
            // Every attribute under the parent whose name starts with "Value" is gathered. Each
            // one is cast to the triggering attribute's value type, so a sibling of another type
            // throws InvalidCastException, which the public method turns into null.
            var manuDefinedValueAttribute = attribute.Parent.GetAttributesByPrefix("Value")?.ToArray();
            // A missing PackageDataLength attribute, or one that is not a byte attribute, leaves
            // this null.
            var manuDefinedPackageLength =
                attribute.Parent.GetAttribute("PackageDataLength") as RdmAttribute<byte>;

            // The triggering attribute's value type chooses the task for all the parent's "Value"
            // attributes.
            var valueType = attribute.GetValueType();

            // With no "Value" siblings, null is returned even for string and bit-field attributes,
            // although those use the attribute itself.
            if (manuDefinedValueAttribute != null && manuDefinedValueAttribute.Length > 0)
            {
                if (valueType == typeof(byte))
                {
                    // Three byte "Value" siblings holding 10, 20 and 30 give a task carrying { 10,
                    // 20, 30 }.
                    return new RdmWriteInt8ParameterValueTask(identifier, portDevice, pid,
                        Array.ConvertAll(manuDefinedValueAttribute, x => ((RdmAttribute<byte>)x).Value));
                }
                else if (valueType == typeof(sbyte))
                {
                    return new RdmWriteInt8ParameterValueTask(identifier, portDevice, pid,
                        Array.ConvertAll(manuDefinedValueAttribute, x => ((RdmAttribute<sbyte>)x).Value));
                }
                else if (valueType == typeof(short))
                {
                    return new RdmWriteInt16ParameterValueTask(identifier, portDevice, pid,
                        Array.ConvertAll(manuDefinedValueAttribute, x => ((RdmAttribute<short>)x).Value));
                }
                else if (valueType == typeof(ushort))
                {
                    return new RdmWriteInt16ParameterValueTask(identifier, portDevice, pid,
                        Array.ConvertAll(manuDefinedValueAttribute, x => ((RdmAttribute<ushort>)x).Value));
                }
                else if (valueType == typeof(int))
                {
                    return new RdmWriteInt32ParameterValueTask(identifier, portDevice, pid,
                        Array.ConvertAll(manuDefinedValueAttribute, x => ((RdmAttribute<int>)x).Value));
                }
                else if (valueType == typeof(uint))
                {
                    return new RdmWriteInt32ParameterValueTask(identifier, portDevice, pid,
                        Array.ConvertAll(manuDefinedValueAttribute, x => ((RdmAttribute<uint>)x).Value));
                }
                else if (valueType == typeof(string))
                {
                    // -1 is passed when no package length is defined and goes to the string task
                    // as its maximum length.
                    var length = manuDefinedPackageLength?.Value ?? -1;
                    return new RdmWriteStringParameterValueTask(identifier, portDevice, pid,
                        ((RdmAttribute<string>)attribute).Value, length);
                }
                else if (valueType == typeof(BitArray))
                {
                    return new RdmWriteBitFieldParameterValueTask(identifier, portDevice, pid,
                        ((RdmAttribute<BitArray>)attribute).Value);
                }

                // Signal attributes produce a Set with no payload.
                if (valueType == typeof(RdmSetEventAttribute))
                {
                    return new RdmWriteSignalParameterValueTask(identifier, portDevice, pid);
                }
            }

            return null;
        }

        private static RdmDeviceSchedulerTaskBase CreateTaskFromStandardParameterId(RdmParameterId pid,
            RdmAttributeBase attribute, RdmIdentifier identifier, RdmPortDevice portDevice)
        {
            // For standard ids, only the attribute's own single value is written.
            var valueType = attribute.GetValueType();
            if (valueType == typeof(byte))
            {
                return new RdmWriteInt8ParameterValueTask(identifier, portDevice, pid,
                    ((RdmAttribute<byte>)attribute).Value);
            }
            else if (valueType == typeof(sbyte))
            {
                return new RdmWriteInt8ParameterValueTask(identifier, portDevice, pid,
                    ((RdmAttribute<sbyte>)attribute).Value);
            }
            else if (valueType == typeof(short))
            {
                return new RdmWriteInt16ParameterValueTask(identifier, portDevice, pid,
                    ((RdmAttribute<short>)attribute).Value);
            }
            else if (valueType == typeof(ushort))
            {
                return new RdmWriteInt16ParameterValueTask(identifier, portDevice, pid,
                    ((RdmAttribute<ushort>)attribute).Value);
            }
            else if (valueType == typeof(int))
            {
                return new RdmWriteInt32ParameterValueTask(identifier, portDevice, pid,
                    ((RdmAttribute<int>)attribute).Value);
            }
            else if (valueType == typeof(uint))
            {
                return new RdmWriteInt32ParameterValueTask(identifier, portDevice, pid,
                    ((RdmAttribute<uint>)attribute).Value);
            }
            else if (valueType == typeof(string))
            {
                return new RdmWriteStringParameterValueTask(identifier, portDevice, pid,
                    ((RdmAttribute<string>)attribute).Value);
            }
            else if (valueType == typeof(DateTime))
            {
                return new RdmWriteDateTimeParameterValueTask(identifier, portDevice, pid,
                    ((RdmAttribute<DateTime>)attribute).Value);
            }
            else if (valueType == typeof(BitArray))
            {
                return new RdmWriteBitFieldParameterValueTask(identifier, portDevice, pid,
                    ((RdmAttribute<BitArray>)attribute).Value);
            }
            else if (valueType == typeof(RdmSetEventAttribute))
            {
                return new RdmWriteSignalParameterValueTask(identifier, portDevice, pid);
            }
            else if (valueType == typeof(RdmRecordSensorEventAttribute))
            {
                // Recording a sensor event writes the recorded sensor index as one byte.
                return new RdmWriteInt8ParameterValueTask(identifier, portDevice, pid,
                    ((RdmRecordSensorEventAttribute)attribute).RecordedSensorIndex);
            }
            else if (valueType == typeof(RdmPerformSelfTestStateAttribute))
            {
                return new RdmWriteInt8ParameterValueTask(identifier, portDevice, pid,
                    ((RdmPerformSelfTestStateAttribute)attribute).TestId);
            }
            else if (valueType == typeof(Devices.Rdm.Structs.RdmCommsStatus))
            {
                return new RdmWriteSignalParameterValueTask(identifier, portDevice, pid);
            }
            else if (valueType == typeof(Devices.Rdm.Structs.RdmCapturePreset))
            {
                return new RdmWriteStructParameterValueTask<Devices.Rdm.Structs.RdmCapturePreset>(identifier,
                    portDevice,
                    pid, ((RdmCapturePresetEventAttribute)attribute).Value);
            }
            else if (valueType == typeof(Devices.Rdm.Structs.RdmPresetPlayback))
            {
                return new RdmWriteStructParameterValueTask<Devices.Rdm.Structs.RdmPresetPlayback>(identifier,
                    portDevice,
                    pid, ((RdmPresetPlaybackEventAttribute)attribute).Value);
            }
            else if (valueType == typeof(bool))
            {
                // A bool attribute yields a task only for FactoryDefaults, sent as a Set with no
                // payload; any other bool pid falls through to null.
                if (pid == RdmParameterId.FactoryDefaults)
                {
                    return new RdmWriteSignalParameterValueTask(identifier, portDevice, pid);
                }
            }
            else if (valueType == typeof(Devices.Rdm.Structs.RdmLockState))
            {
                return new RdmWriteStructParameterValueTask<Devices.Rdm.Structs.RdmLockState>(identifier, portDevice,
                    pid,
                    ((RdmLockStateEventAttribute)attribute).Value);
            }
            else if (valueType == typeof(RdmResetDeviceEventAttribute))
            {
                // The reset type enum is cast to one byte for the payload.
                return new RdmWriteInt8ParameterValueTask(identifier, portDevice, pid,
                    (byte)((RdmResetDeviceEventAttribute)attribute).ResetType);
            }

            // Any value type not matched above gives no task.
            return null;
        }

        /// <summary>
        /// Returns false and leaves the identifier Empty when the attribute is null, the
        /// grandparent's id has no port id, or that id cannot be turned into a fixture identifier.
        /// </summary>
        private static bool GetDeviceIdentifierFromAttribute(RdmAttributeBase attribute,
            out RdmIdentifier identifier)
        {
            identifier = RdmIdentifier.Empty;
            if (attribute == null)
            {
                return false;
            }

            // The same grandparent element whose supported parameters were checked supplies the
            // id.
            var id = attribute.Parent.Parent.Id;
            if (id.PortId == null)
            {
                return false;
            }

            var fixtureIdentifier = id.ToFixtureIdentifier();
            if (fixtureIdentifier == null)
            {
                return false;
            }

            identifier = fixtureIdentifier.Value;
            return true;
        }
    }
}
