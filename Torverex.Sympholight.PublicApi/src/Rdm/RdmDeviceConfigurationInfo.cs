using System;
using Torverex.Model.Devices;
using Torverex.Model.Devices.Rdm;

namespace Torverex.Sympholight.PublicApi.Rdm;

/// <summary>
///     Describes the configuration of a RDM device. Also includes the identifier of the device.
/// </summary>
public sealed class RdmDeviceConfigurationInfo
{
    private readonly RdmDeviceConfiguration _config;
    private readonly ConfiguredDevice _configuredDevice;

    /// <summary>
    ///     Initializes a new instance of the <see cref="RdmDeviceConfigurationInfo" /> class.
    /// </summary>
    /// <param name="configuredDevice">The configured device.</param>
    /// <param name="config">The configuration.</param>
    public RdmDeviceConfigurationInfo

        (
            ConfiguredDevice configuredDevice,
            RdmDeviceConfiguration config)
    {
        _configuredDevice = configuredDevice;
        _config           = config;
    }

    /// <summary>
    ///     Gets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public Guid Identifier
    {
        // Guid.Parse throws FormatException if the stored identifier is not a valid GUID string,
        // so reading this member can fail at serialization time.
        get { return Guid.Parse(_configuredDevice.Identifier); }
    }

    /// <summary>
    ///     Gets the identifier of the device.
    /// </summary>
    /// <value>The RDM device identifier.</value>
    public string RdmDeviceIdentifier
    {
        // Read through on every access, so this reflects the live device identifier at the moment
        // of reading rather than at construction.
        get { return _configuredDevice.LiveDeviceIdentifier.Value; }
    }

    /// <summary>
    ///     Gets the name of the alias.
    /// </summary>
    /// <value>The name of the alias.</value>
    public string AliasName
    {
        get { return _config.AliasNameProperty.Value; }
    }

    /// <summary>
    ///     Gets the location name.
    /// </summary>
    /// <value>The name of the location.</value>
    public string LocationName
    {
        get { return _config.LocationNameProperty.Value; }
    }

    /// <summary>
    ///     Gets the x position.
    /// </summary>
    /// <value>The position X.</value>
    public double PositionX
    {
        // Unlike the input data, position is exposed as non-nullable, so the response always
        // contains a number here.
        get { return _config.PositionXProperty.Value; }
    }

    /// <summary>
    ///     Gets the y position.
    /// </summary>
    /// <value>The position Y.</value>
    public double PositionY
    {
        get { return _config.PositionYProperty.Value; }
    }

    /// <summary>
    ///     Gets the alarm minimum for all sensors.
    /// </summary>
    /// <value>The alarm minimum.</value>
    public double? AlarmMin
    {
        // Alarm limits stay nullable so an unset limit serializes as null rather than zero.
        get { return _config.AlarmMinProperty.Value; }
    }

    /// <summary>
    ///     Gets the alarm maximum for all sensors.
    /// </summary>
    /// <value>The alarm maximum.</value>
    public double? AlarmMax
    {
        get { return _config.AlarmMaxProperty.Value; }
    }
}
