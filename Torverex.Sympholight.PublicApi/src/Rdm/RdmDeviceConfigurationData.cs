using System.ComponentModel.DataAnnotations;

namespace Torverex.Sympholight.PublicApi.Rdm;

/// <summary>
///     Describes a configuration for a RDM device. (Id must be assigned in derived class.)
/// </summary>
public class RdmDeviceConfigurationData
{
    /// <summary>
    ///     Gets or sets the identifier of the device.
    /// </summary>
    /// <value>The RDM device identifier.</value>
    [Required]
    public string RdmDeviceIdentifier
    {
        // Only this member carries [Required]; the other configuration members stay null when the
        // client omits them.
        get;
        set;
    }

    /// <summary>
    ///     Gets or sets an alias name that may be different from the RDM device label. Optional.
    /// </summary>
    /// <value>The alias name.</value>
    public string AliasName
    {
        get;
        set;
    }

    /// <summary>
    ///     Gets or sets the name of the location where the device is. Optional.
    /// </summary>
    /// <value>The name of the location.</value>
    public string LocationName
    {
        get;
        set;
    }

    /// <summary>
    ///     Gets or sets the X position. Optional.
    /// </summary>
    /// <value>The position X. Limit: 0..255.</value>
    public double? PositionX
    {
        // Nothing in this class enforces the documented 0..255 limit; a value outside it passes
        // model validation unchanged.
        get;
        set;
    }

    /// <summary>
    ///     Gets or sets the Y position. Optional.
    /// </summary>
    /// <value>The position Y. Limit: 0..255.</value>
    public double? PositionY
    {
        get;
        set;
    }

    /// <summary>
    ///     Gets or sets the minimum value for all sensors. Optional.
    /// </summary>
    /// <value>The alarm minimum. Limit: 0..255.</value>
    public double? AlarmMin
    {
        // Null means no lower alarm threshold was given, which is distinct from a threshold of
        // zero.
        get;
        set;
    }

    /// <summary>
    ///     Gets or sets the maximum value for all sensors. If exceeded, the overheat status triggers. Optional.
    /// </summary>
    /// <value>The alarm maximum. Limit: 0..255.</value>
    public double? AlarmMax
    {
        get;
        set;
    }
}
