/*
 * Holds the distributed data of one RDM device and converts raw sensor readings into scaled
 * values. Initialize copies a descriptor onto the inherited properties and registers one nullable
 * double property per sensor definition, kept in _sensorProperties in definition order.
 * SetSensorValue then finds a property by sensor index, scales the reading and commits. Until
 * Initialize has run, the list is empty and every sensor update is ignored.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Torverex.DistributedData;
using Torverex.Model.Devices.Rdm;
using System.Linq;
using System.Diagnostics;

namespace Torverex.Sympholight.Rdm;

/// <summary>
/// 	Represents an instance of <see cref="DistributedObject"/> that contains distributed data for an
/// 	<see cref="RdmDevice"/>.
/// </summary>
[PublicAPI]
public class RdmDeviceSympholight : RdmDevice
{
    /// <summary>A <see cref="List{IDistributedObjectProperty}"/> of sensor properties.</summary>
    protected readonly List<IDistributedObjectProperty<double?>> _sensorProperties = new();

    /// <summary>
    /// 	Intializes a new <see cref="RdmDeviceSympholight"/> object.
    /// </summary>
    public RdmDeviceSympholight(DistributedRepository owner, string type, string identifier)
        : base(owner, type, identifier) { }

    internal void Initialize(RdmDeviceDescriptor deviceDescriptor)
    {
        DeviceInfo = deviceDescriptor.DeviceInfo;
        DevicePowerCycles = deviceDescriptor.DevicePowerCycles;
        DeviceHours = deviceDescriptor.DeviceHours;
        DeviceLabel = deviceDescriptor.DeviceLabel;
        DmxStartAddress = deviceDescriptor.DmxStartAddress;
        LampState = deviceDescriptor.LampState;
        ManufacturerLabel = deviceDescriptor.ManufacturerLabel;
        SoftwareVersionLabel = deviceDescriptor.SoftwareVersionLabel;
        SensorDefinitions = deviceDescriptor.SensorDefinitions;
        // Each list index must match its definition's index, because SetSensorValue uses one index
        // for both.
        _sensorProperties.Clear();
        for(var i = 0; i < deviceDescriptor.SensorDefinitions.Length; i++)
        {
            var definition = deviceDescriptor.SensorDefinitions[i];
            var property = RegisterProperty<double?>(definition.Identifier, default); // Add as property
            _sensorProperties.Add(property);
            // A null reading stays null after multiplying; a raw 250 with scale factor 0.1 becomes
            // 25.0.
            if(i < deviceDescriptor.SensorValues.Length)
                property.Value = deviceDescriptor.SensorValues[i] * definition.ScaleFactor;
        }
    }

    internal void SetSensorValue(byte sensorIndex, short sensorValue)
    {
        // Sensor indexes run from zero, so with three sensors an index of 3 or more is dropped.
        if(sensorIndex >= _sensorProperties.Count) return; // bail it's not known
        var sensorProperty = _sensorProperties[sensorIndex];
        Debug.Assert(string.Equals(sensorProperty.Name, $"Sensor_{sensorIndex}", StringComparison.Ordinal));
        var sensorDefinition = SensorDefinitions.ElementAt(sensorIndex);
        sensorProperty.Value = sensorValue * sensorDefinition.ScaleFactor;
        // Each sensor update is committed at once, unlike the attribute updates in the observer,
        // which commit after setting the property.
        Commit();
    }
}
