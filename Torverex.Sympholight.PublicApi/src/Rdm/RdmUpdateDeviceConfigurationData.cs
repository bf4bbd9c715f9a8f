using System;
using System.ComponentModel.DataAnnotations;

namespace Torverex.Sympholight.PublicApi.Rdm;

/// <summary>
///     Describes a configuration for a RDM device that is being updated (so it references an existing configuration).
/// </summary>
public class RdmUpdateDeviceConfigurationData : RdmDeviceConfigurationData
{
    /// <summary>
    ///     Gets or sets the identifier of the device configuration.
    /// </summary>
    /// <value>The identifier.</value>
    [Required]
    public Guid Identifier
    {
        // Guid is a value type, so [Required] cannot detect an omitted value; a missing identifier
        // binds as Guid.Empty and passes validation.
        get;
        set;
    }
}
