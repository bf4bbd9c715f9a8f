using System;
using JetBrains.Annotations;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Model.Devices.Rdm;

namespace Torverex.Sympholight.Rdm;

/// <summary>
/// 	Represents a observer that updates an <see cref="RdmDeviceRepositorySympholight"/> following changes to an
/// 	<see cref="IRdmRunTimeModel"/> and events of a <see cref="SympholightRdmManager"/>.
/// </summary>
[PublicAPI]
public class RdmDeviceRepositoryModelObserver : IDisposable
{
    /// <summary>
    /// 	The instance of <see cref="IRdmRunTimeModel"/> that models the discovered topology.
    /// </summary>
    private readonly IRdmRunTimeModel _rdmRunTimeModel;
    /// <summary>
    /// The manager supplies the discovery, lost and cleared events, while the run-time model
    /// supplies removals and attribute changes, so both sources must be watched to keep the
    /// repository current.
    /// </summary>
    private readonly SympholightRdmManager _rdmModelManager;

    /// <summary>
    /// 	The instance of <see cref="RdmDeviceRepositorySympholight"/> that is observed and updated by this
    /// 	<see cref="RdmDeviceRepositoryModelObserver"/>.
    /// </summary>
    private readonly RdmDeviceRepositorySympholight _repository;

    /// <summary>
    /// 	Whether this <see cref="RdmDeviceRepositoryModelObserver"/> has been disposed.
    /// 	<see langword="true"/> if disposed, otherwise <see langword="false"/>.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// 	Creates an instance of the <see cref="RdmDeviceRepositoryModelObserver"/> type.
    /// </summary>
    /// <param name="rdmRunTimeModel">
    ///     An <see cref="IRdmRunTimeModel"/> instance, essentially modelling a topology. The
    /// 	<see cref="IRdmRunTimeModel"/>'s events will be observed by this type.
    /// </param>
    /// <param name="rdmManager">
    ///     The <see cref="SympholightRdmManager"/> whose discovery, lost and cleared events will be observed.
    /// </param>
    /// <param name="repository">
    ///     An instance of <see cref="RdmDeviceRepositorySympholight"/> that will have its fixture observer within
    /// 	it updated.
    /// </param>
    public RdmDeviceRepositoryModelObserver(
        IRdmRunTimeModel rdmRunTimeModel,
        SympholightRdmManager rdmManager,
        RdmDeviceRepositorySympholight repository)
    {
        _rdmRunTimeModel = rdmRunTimeModel
                           ?? throw new ArgumentNullException(nameof(rdmRunTimeModel));

        _rdmModelManager = rdmManager ?? throw new ArgumentNullException(nameof(rdmManager));

        _repository = repository
                      ?? throw new ArgumentNullException(nameof(repository));

        // Register event handlers on input
        _rdmModelManager.RdmDeviceDiscoveryEvent += HandleRdmDeviceDiscoveryEvent;
        // Devices can disappear either through the manager's lost event or through the run-time
        // model's removal event; both paths call RemoveDevice, so removal must tolerate an
        // identifier that is already gone.
        _rdmModelManager.RdmDeviceLost += HandleRdmDeviceLostEvent;
        _rdmModelManager.RdmManagerCleared += HandleRdmDevicesCleared;

        _rdmRunTimeModel.TopologyElementChanged += HandleRdmTopologyElementRemovedEvent;
        _rdmRunTimeModel.RdmAttributeChanged += HandleRdmAttributeChangedEvent;
    }

    /// <summary>
    /// 	Disposes of this <see cref="RdmDeviceRepositoryModelObserver"/> and detaches event-handlers.
    /// </summary>
    public void Dispose()
    {
        // Dispose is idempotent; the flag prevents a second pass from detaching handlers twice.
        if(_isDisposed) return;
        _isDisposed = true;

        _rdmModelManager.RdmDeviceDiscoveryEvent -= HandleRdmDeviceDiscoveryEvent;
        _rdmModelManager.RdmDeviceLost -= HandleRdmDeviceLostEvent;
        _rdmModelManager.RdmManagerCleared -= HandleRdmDevicesCleared;
        _rdmRunTimeModel.TopologyElementChanged -= HandleRdmTopologyElementRemovedEvent;
        _rdmRunTimeModel.RdmAttributeChanged -= HandleRdmAttributeChangedEvent;
    }

    /// <summary>
    /// 	Handles the event that signals device discovery.
    /// </summary>
    /// <param name="sender">The sender of the event. i.e. an instance of <see cref="SympholightRdmManager"/></param>
    /// <param name="e">The event args.</param>
    private void HandleRdmDeviceDiscoveryEvent(
        object sender,
        RdmDeviceDiscoveryEventArgs e)
    {
        // Only handle root devices and subdevices whose discovery has completed
        if(e.EventType != RdmDeviceDiscoveryEventType.DiscoveryCompleted) return;
        // Only root devices and sub-devices map to fixtures; other topology elements such as
        // attributes are ignored.
        if(!e.Element.Id.IsRootDevice() && !e.Element.Id.IsSubDevice()) return;

        // Get identifier, ensure it's not already known
        var fixtureIdentifier = e.Element.Id.ToFixtureIdentifier();
        // A duplicate Found event for an already stored identifier is dropped, so the existing
        // entry is never reinitialised or overwritten here.
        if(fixtureIdentifier == null || _repository.IsKnownDevice(fixtureIdentifier.Value)) return;

        // Only devices whose RDM manufacturer ID matches this value are stored; all others are
        // ignored even though they were discovered.
        if(fixtureIdentifier.Value.RdmUniqueId.ManufacturerId != 5852) return;

        // Initialize an instance of the required model, an RdmDeviceDescriptor, which will be
        // used by the repository to construct the actual model.
        var deviceDescriptor = CreateDeviceDescriptorFromTopologyElement(e.Element);
        // A null descriptor means the element was incomplete, had a zero footprint, or failed to
        // read; the device is then not added and stays unknown, so a later Found event can try
        // again.
        if(deviceDescriptor == null) return;

        _repository.AddRdmDevice(fixtureIdentifier.Value, deviceDescriptor);
    }

    /// <summary>
    /// 	Handles the event that signals device lost.
    /// </summary>
    /// <param name="sender">The sender of the event. i.e. an instance of <see cref="SympholightRdmManager"/></param>
    /// <param name="e">The event args.</param>
    private void HandleRdmDeviceLostEvent(
        object sender,
        RdmDeviceLostEventArgs e)
    {
        _repository.RemoveDevice(e.Identifier);
    }

    /// <summary>
    /// 	Handles the event that signals a topology element was removed.
    /// </summary>
    /// <param name="sender">The sender of the event. i.e. an instance of <see cref="IRdmRunTimeModel"/></param>
    /// <param name="args">The event args; only removals of an <see cref="RdmTopologyElement"/> are handled.</param>
    private void HandleRdmTopologyElementRemovedEvent(
        object sender,
        RdmModelTopologyElementChangedEventArgs args)
    {
        if(args.EventType != RdmModelEventType.Removed) return;
        var e = args.ModelElement;
        // The filter mirrors the discovery handler so that only elements that could have been
        // added are removed.
        if(!e.Id.IsRootDevice() && !e.Id.IsSubDevice()) return;
        var fixtureIdentifier = e.Id.ToFixtureIdentifier();
        if(fixtureIdentifier != null) _repository.RemoveDevice(fixtureIdentifier.Value);
    }

    /// <summary>
    /// Applies a single changed attribute to the stored fixture; changes for fixtures that were
    /// never added, for example other manufacturers, are ignored because GetDevice returns null.
    /// </summary>
    private void HandleRdmAttributeChangedEvent(
        object sender,
        RdmModelAttributeChangedEventArgs args)
    {
        var e = args.ModelElement;
        // Get what fixture this updated should target
        var fixtureIdentifier = e.Id.TopologyElementId.ToFixtureIdentifier();
        if(fixtureIdentifier == null) return;
        var fixture = _repository.GetDevice(fixtureIdentifier.Value);
        if(fixture==null) return;

        switch(e.Id.AttributeIdentifier)
        {
            case "PresentValue":
                // Sensor present values are matched by element name prefix, and the sensor index
                // is taken from the sibling SensorId attribute, not from the element name.
                if(e.Id.ElementIdentifier.StartsWith("SensorValue", StringComparison.Ordinal))
                {
                    if(e is RdmAttribute<short> val
                       && val.Parent.GetAttribute("SensorId") is RdmAttribute<byte> sensorIndexAttribute)
                    {
                        fixture.SetSensorValue(sensorIndexAttribute.Value, val.Value);
                    }
                }

                break;
            // Each case checks the generic type as well as the name, so an attribute with the
            // expected name but a different value type is silently skipped.
            case "DeviceHours" when e is RdmAttribute<uint> hours:
                fixture.DeviceHours = hours.Value;
                fixture.Commit();
                break;
            case "DevicePowerCycles" when e is RdmAttribute<uint> cycles:
                fixture.DevicePowerCycles = cycles.Value;
                fixture.Commit();
                break;
            case "DeviceLabel" when e is RdmAttribute<string> label:
                fixture.DeviceLabel = label.Value;
                fixture.Commit();
                break;
            case "DmxStartAddress" when e is RdmAttribute<ushort> address:
                fixture.DmxStartAddress = address.Value;
                fixture.Commit();
                break;
            case "LampState" when e is RdmAttribute<byte> lampState:
                // The raw byte is cast without validation, so values outside the defined LampState
                // members are stored as they are.
                fixture.LampState = (LampState)lampState.Value;
                fixture.Commit();
                break;
        }
    }

    /// <summary>
    /// A manager clear removes every stored fixture at once instead of raising a lost event for
    /// each device.
    /// </summary>
    private void HandleRdmDevicesCleared(object sender, EventArgs e)
    {
        _repository.Clear();
    }

    /// <summary>
    /// 	Creates an instance of <see cref="RdmDeviceDescriptor"/> based on the specified
    /// 	<paramref name="deviceElement"/>.
    /// </summary>
    /// <param name="deviceElement">The <see cref="RdmTopologyElement"/> to use.</param>
    /// <returns>
    /// 	A new instance of <see cref="RdmDeviceDescriptor"/> based on the specified
    /// 	<paramref name="deviceElement"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// 	Thrown if <paramref name="deviceElement"/> is <see langword="null"/>.
    /// </exception>
    private RdmDeviceDescriptor? CreateDeviceDescriptorFromTopologyElement(RdmTopologyElement deviceElement)
    {
        if(deviceElement is null) throw new ArgumentNullException(nameof(deviceElement));

        try
        {
            var deviceInfo = GetDeviceInfoFromTopologyElement(deviceElement);
            // Devices with a DMX footprint of zero yield no descriptor and are never added.
            if(deviceInfo.DmxFootprint > 0)
            {
                var sensors = GetSensorDefinitionFromTopologyElement(deviceElement, deviceInfo.SensorCount);
                var sensorValues = GetSensorValuesFromTopologyElement(deviceElement, deviceInfo.SensorCount);
                // Required attributes throw when missing, which the catch below turns into a null
                // result; optional ones fall back to empty strings or nulls.
                var dmxStartAddress = GetRequiredAttributeValueFromTopologyElement<ushort>(deviceElement, "DmxStartAddress");
                var softwareVersionLabel = GetRequiredAttributeValueFromTopologyElement<string>(deviceElement, "SoftwareVersionLabel");
                if(!GetOptionalAttributeValueFromTopologyElement<string>(deviceElement, "DeviceLabel", out var deviceLabel))
                    deviceLabel = string.Empty;

                if(!GetOptionalAttributeValueFromTopologyElement<string>(deviceElement, "ManufacturerLabel", out var manufacturerLabel))
                manufacturerLabel = string.Empty;

                uint? hours = null;
                if(GetOptionalAttributeValueFromTopologyElement<uint>(deviceElement, "DeviceHours", out var hoursValue))
                    hours = hoursValue;

                uint? powerCycles = null;
                if(GetOptionalAttributeValueFromTopologyElement<uint>(deviceElement, "DevicePowerCycles", out var powerCyclesValue))
                    powerCycles = powerCyclesValue;

                LampState? lampstate = null;
                if(GetOptionalAttributeValueFromTopologyElement<byte>(deviceElement, "LampState", out var lampStateValue))
                    lampstate = (LampState?)lampStateValue;

                return new RdmDeviceDescriptor(
                    deviceInfo,
                    dmxStartAddress,
                    deviceLabel,
                    manufacturerLabel,
                    softwareVersionLabel,
                    sensors,
                    hours,
                    powerCycles,
                    lampstate,
                    sensorValues);
            }
        }
        catch(Exception)
        {
            // Failed to create device
        }

        return null;
    }

    /// <summary>
    /// Throws when the element is missing, and throws InvalidCastException when the attribute is
    /// absent or has a different value type; callers rely on the surrounding catch.
    /// </summary>
    private static TValueType GetRequiredAttributeValueFromTopologyElement<TValueType>(
        RdmTopologyElement element,
        string atttributeIdentifier)
    {
        // The element and the attribute inside it share the same identifier.
        var deviceInfoElement = element.GetElement(atttributeIdentifier)
                                ?? throw new ArgumentNullException($"Element with ID {atttributeIdentifier} not found.");
        return ((RdmAttribute<TValueType>)deviceInfoElement.GetAttribute(atttributeIdentifier)).Value;
    }

    private static bool GetOptionalAttributeValueFromTopologyElement<TValueType>(
        RdmTopologyElement element,
        string atttributeIdentifier,
        out TValueType result)
    {
        var deviceInfoElement = element.GetElement(atttributeIdentifier);
        if(deviceInfoElement is null)
        {
            result = default;
            return false;
        }

        result = ((RdmAttribute<TValueType>)deviceInfoElement.GetAttribute(atttributeIdentifier)).Value;
        return true;
    }

    private static SensorDefinitionData[] GetSensorDefinitionFromTopologyElement(
        RdmTopologyElement element,
        byte sensorCount)
    {
        // An index whose definition element is missing keeps the default struct, with a null
        // Identifier and a zero ScaleFactor.
        var sensorDefinitions = new SensorDefinitionData[sensorCount];
        for(var i = 0; i < sensorCount; i++)
        {
            var sensor = element.GetElement($"SensorDefinition {i}");
            if(sensor is null) continue;
            var maximumValue = ((RdmAttribute<short>)sensor.GetAttribute("NormalMaximumValue")).Value;
            var minimumValue = ((RdmAttribute<short>)sensor.GetAttribute("NormalMinimumValue")).Value;
            var maximumRangeValue = ((RdmAttribute<short>)sensor.GetAttribute("RangeMaximumValue")).Value;
            var minimumRangeValue = ((RdmAttribute<short>)sensor.GetAttribute("RangeMinimumValue")).Value;
            var unit = ((RdmAttribute<Devices.Rdm.Enum.RdmSensorUnit>)sensor.GetAttribute("Unit")).Value;
            var prefix = ((RdmAttribute<Devices.Rdm.Enum.RdmSensorPrefix>)sensor.GetAttribute("Prefix")).Value;
            double scaleFactor;
            sensorDefinitions[i].Unit = SensorUnitHelper.GetUnitText(unit, prefix, out scaleFactor);
            sensorDefinitions[i].Identifier = $"Sensor_{i}";
            sensorDefinitions[i].Description = ((RdmAttribute<string>)sensor.GetAttribute("Description")).Value;
            sensorDefinitions[i].SensorType = (SensorType)((RdmAttribute<Devices.Rdm.Enum.RdmSensorType>)sensor.GetAttribute("Type")).Value;

            // The extreme short values mean "not given" and become null; other limits are scaled,
            // for example a raw value of 250 with a scale factor of 0.1 gives 25.0.
            sensorDefinitions[i].NormalMax = maximumValue == short.MaxValue
                                             ? null
                                             : maximumValue * scaleFactor;
            sensorDefinitions[i].NormalMin = minimumValue == short.MinValue
                                             ? null
                                             : minimumValue * scaleFactor;
            sensorDefinitions[i].RangeMax = maximumRangeValue == short.MaxValue
                                            ? null
                                            : maximumRangeValue * scaleFactor;
            sensorDefinitions[i].RangeMin = minimumRangeValue == short.MinValue
                                            ? null
                                            : minimumRangeValue * scaleFactor;
            sensorDefinitions[i].ScaleFactor = scaleFactor;
        }

        return sensorDefinitions;
    }

    private static short?[] GetSensorValuesFromTopologyElement(
        RdmTopologyElement element,
        byte sensorCount)
    {
        // A missing value element leaves null at that index, so the array length always equals
        // sensorCount.
        var values = new short?[sensorCount];
        for(var i = 0; i < sensorCount; i++)
        {
            var sensorValueElement = element.GetElement($"SensorValue {i}");
            if(sensorValueElement != null)
            {
                var value = ((RdmAttribute<short>)sensorValueElement.GetAttribute("PresentValue")).Value;
                values[i] = value;
            }
        }

        return values;
    }

    private static DeviceInfoData GetDeviceInfoFromTopologyElement(RdmTopologyElement element)
    {
        var deviceInfoElement = element.GetElement("DeviceInfo")
                                ?? throw new ArgumentNullException("DeviceInfo");

        // ProtocolVersion needs its own attribute type to read major and minor, so it is checked
        // with a pattern instead of a cast.
        if(deviceInfoElement.GetAttribute("ProtocolVersion")
           is not Devices.Rdm.Model.AttributeDefinitions.RdmVersionAttribute protocolVersionAttribute)
        {
            throw new ArgumentNullException(nameof(protocolVersionAttribute));
        }

        var deviceInfo = new DeviceInfoData
        {
            DeviceModelId = ((RdmAttribute<ushort>)deviceInfoElement.GetAttribute("DeviceModelID")).Value,
            ProductCategory = (ProductCategory)((RdmAttribute<Devices.Rdm.Enum.RdmProductCategory>)deviceInfoElement.GetAttribute("ProductCategory")).Value,
            ProtocolVersion = new Model.Devices.Rdm.Version(protocolVersionAttribute.Value.Major, protocolVersionAttribute.Value.Minor),
            SoftwareVersionId = ((RdmAttribute<uint>)deviceInfoElement.GetAttribute("SoftwareVersionID")).Value,
            SubDeviceCount = ((RdmAttribute<ushort>)deviceInfoElement.GetAttribute("Sub-DeviceCount")).Value,
            SensorCount = ((RdmAttribute<byte>)deviceInfoElement.GetAttribute("SensorCount")).Value,
            DmxFootprint = ((RdmAttribute<ushort>)deviceInfoElement.GetAttribute("DMX512Footprint")).Value,
            DmxPersonality = ((RdmAttribute<byte>)deviceInfoElement.GetAttribute("CurrentDMX512Personality")).Value,
            DmxPersonalityCount = ((RdmAttribute<byte>)deviceInfoElement.GetAttribute("DMX512PersonalitiesCount")).Value
        };
        return deviceInfo;
    }
}
