using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Torverex.Fundamentals.UserManagement;


namespace Torverex.Sympholight.PublicApi.Authorization;

/// <summary>
/// Represents user's credentials used to log in. The structure is used internally by the Sympholight REST API and shouldn't be used by other clients.
/// </summary>
public sealed class LoginData
{
    /// <summary>
    /// Represents the user name.
    /// </summary>
    [Required]
    [ReadOnly(false)]
    public string Username { get; set; }
    /// <summary>
    /// The user password.
    /// </summary>
    [Required]
    [ReadOnly(false)]
    public string Password { get; set; }
}
