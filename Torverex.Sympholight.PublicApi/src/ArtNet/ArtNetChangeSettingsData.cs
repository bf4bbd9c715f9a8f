using System.ComponentModel;
using System.ComponentModel.DataAnnotations;


namespace Torverex.Sympholight.PublicApi.ArtNet;

/// <summary>
/// Represents the information about an ART-NET device that needs to be changed. The structure is used by the Sympholight REST API to change ART-NET device settings.
/// </summary>
public sealed class ArtNetChangeSettingsData
{
    /// <summary>
    /// Gets or sets the current IP address of the ART-NET device.
    /// </summary>
    [Required]
    [ReadOnly(false)]
    public string CurrentIp { get; set; }

    /// <summary>
    /// Gets or sets the bind index of the ART-NET device.
    /// </summary>
    [Required]
    [ReadOnly(false)]
    public byte BindIndex { get; set; }
    /// <summary>
    /// Represents the net switch.
    /// </summary>
    [ReadOnly(false)]
    public byte? NetSwitch { get; set; }
    /// <summary>
    /// Gets or sets the sub-switch index.
    /// </summary>
    [ReadOnly(false)]
    public byte? SubSwitch { get; set; }
    /// <summary>
    /// SwIn data array
    /// </summary>
    [ReadOnly(false)]
    [MinLength(4)]
    [MaxLength(4)]
    public uint[]? SwIn { get; set; }

    /// <summary>
    /// SwOut data array.
    /// </summary>
    [ReadOnly(false)]
    [MinLength(4)]
    [MaxLength(4)]
    public uint[]? SwOut { get; set; }
    /// <summary>
    /// Sets or gets the short name.
    /// </summary>
    [StringLength(17)]
    [ReadOnly(false)]
    public string ShortName { get; set; }
    /// <summary>
    /// Sets or gets the long name.
    /// </summary>
    [StringLength(63)]
    [ReadOnly(false)]
    public string LongName { get; set; }
}
