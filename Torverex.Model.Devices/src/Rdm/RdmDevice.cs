/*
 * Models an RDM device as a live device whose state lives in distributed properties registered in
 * the constructor, and each public property reads and writes one of them. The device label, start
 * address, hours, power cycles and lamp state have public setters. Identity data, the manufacturer
 * and software labels and the sensor definitions can be set only from derived classes.
 * GetDeviceInformation passes the labels and identifier on to callers of the base class.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Torverex.DistributedData;

namespace Torverex.Model.Devices.Rdm;

public class RdmDevice : LiveDevice
{
    /// <summary>
    /// These fields are protected, so derived classes can use each distributed property directly as
    /// well as through the wrappers below.
    /// </summary>
    protected readonly IDistributedObjectProperty<DeviceInfoData> DeviceInfoProperty;
    protected readonly IDistributedObjectProperty<string> DeviceLabelProperty;
    protected readonly IDistributedObjectProperty<string> ManufacturerLabelProperty;
    protected readonly IDistributedObjectProperty<string> SoftwareVersionLabelProperty;
    protected readonly IDistributedObjectListProperty<SensorDefinitionData> SensorDefinitionsProperty;
    protected readonly IDistributedObjectProperty<ushort> DmxStartAddressProperty;
    protected readonly IDistributedObjectProperty<uint?> DeviceHoursProperty;
    protected readonly IDistributedObjectProperty<uint?> DevicePowerCyclesProperty;
    protected readonly IDistributedObjectProperty<LampState?> LampStateProperty;

    /// <summary>
    /// Each field is registered under its own name through nameof, so renaming a field changes the
    /// key it is stored under.
    /// </summary>
    public RdmDevice(DistributedRepository owner, string type, string identifier)
        : base(owner, type, identifier)
    {
        // default gives a DeviceInfoData with every field zero, including
        // ProductCategory.NotDeclared.
        DeviceInfoProperty = RegisterProperty(nameof(DeviceInfoProperty), (DeviceInfoData)default);
        DeviceLabelProperty = RegisterProperty(nameof(DeviceLabelProperty), string.Empty);
        ManufacturerLabelProperty = RegisterProperty(nameof(ManufacturerLabelProperty), string.Empty);
        SoftwareVersionLabelProperty = RegisterProperty(nameof(SoftwareVersionLabelProperty), string.Empty);
        SensorDefinitionsProperty = RegisterListProperty<SensorDefinitionData>(nameof(SensorDefinitionsProperty));
        DmxStartAddressProperty = RegisterProperty(nameof(DmxStartAddressProperty), (ushort)0);
        // Hours, power cycles and lamp state start null, so until they are set they read as no
        // value rather than zero.
        DeviceHoursProperty = RegisterProperty(nameof(DeviceHoursProperty), (uint?)null);
        DevicePowerCyclesProperty = RegisterProperty(nameof(DevicePowerCyclesProperty), (uint?)null);
        LampStateProperty = RegisterProperty(nameof(LampStateProperty), (LampState?)null);
    }

    public uint? DeviceHours
    {
        get => DeviceHoursProperty.Value;
        set => DeviceHoursProperty.Value = value;
    }

    public uint? DevicePowerCycles
    {
        get => DevicePowerCyclesProperty.Value;
        set => DevicePowerCyclesProperty.Value = value;
    }

    public LampState? LampState
    {
        get => LampStateProperty.Value;
        set => LampStateProperty.Value = value;
    }

    public DeviceInfoData DeviceInfo
    {
        get => DeviceInfoProperty.Value;
        protected set => DeviceInfoProperty.Value = value;
    }

    public string DeviceLabel
    {
        get => DeviceLabelProperty.Value;
        set => DeviceLabelProperty.Value = value;
    }

    public string ManufacturerLabel
    {
        get => ManufacturerLabelProperty.Value;
        protected set => ManufacturerLabelProperty.Value = value;
    }

    public string SoftwareVersionLabel
    {
        get => SoftwareVersionLabelProperty.Value;
        protected set => SoftwareVersionLabelProperty.Value = value;
    }

    public IReadOnlyCollection<SensorDefinitionData> SensorDefinitions
    {
        get => SensorDefinitionsProperty.Value;
        // A null assignment becomes an empty array, so the list property gets an empty list
        // instead of null; the setter goes through UpdateValue rather than Value.
        protected set => SensorDefinitionsProperty.UpdateValue(value ?? Array.Empty<SensorDefinitionData>());
    }

    public ushort DmxStartAddress
    {
        get => DmxStartAddressProperty.Value;
        set => DmxStartAddressProperty.Value = value;
    }

    #region General

    public override void GetDeviceInformation(out string name, out string manufacturer, out string address)
    {
        name = DeviceLabel;
        manufacturer = ManufacturerLabel;
        // Identifier, inherited from the base class, is reported as the address.
        address = Identifier;
    }

    /// <summary>
    /// Reports connected unconditionally, without checking any state.
    /// </summary>
    public override bool CheckIfConnected() => true;

    #endregion General
}
