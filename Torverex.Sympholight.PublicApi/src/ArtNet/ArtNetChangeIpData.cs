using System.ComponentModel;
using System.ComponentModel.DataAnnotations;


namespace Torverex.Sympholight.PublicApi.ArtNet;

/// <summary>
/// Represents the information about an ART-NET device IP address that needs to be changed. The structure is used by the Sympholight REST API to change ART-NET device IP addresses.
/// </summary>
public sealed class ArtNetChangeIpData
{
    /// <summary>
    /// Gets or sets the current IP address of the ART-NET device.
    /// </summary>
    [Required]
    [ReadOnly(false)]
    public string CurrentIp { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether DHCP should be enabled on the ART-NET device.
    /// </summary>
    [ReadOnly(false)]
    public bool EnableDhcp { get; set; }

    /// <summary>
    /// Gets or sets the new IP address to assign to the ART-NET device.
    /// </summary>
    [ReadOnly(false)]
    public string NewIp { get; set; }

    /// <summary>
    /// Gets or sets the new subnet mask to assign to the ART-NET device.
    /// </summary>
    [ReadOnly(false)]
    public string NewSubnetMask { get; set; }
}
