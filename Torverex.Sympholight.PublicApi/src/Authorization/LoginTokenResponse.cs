using System;

namespace Torverex.Sympholight.PublicApi.Authorization;

/// <summary>
/// Contains the result of a successful log in.
/// </summary>
public sealed class LoginTokenResponse
{
    /// <summary>
    /// Defaults keep both properties non-null when the parameterless constructor is used for
    /// deserialization.
    /// </summary>
    public string Token { get; set; } = String.Empty;
    public DateTime Expires { get; set; } = DateTime.Now;

    /// <summary>
    /// Create a new instance of <see cref="LoginTokenResponse"/>.
    /// </summary>
    public LoginTokenResponse() { }

    /// <summary>
    /// Create a new instance of <see cref="LoginTokenResponse"/>.
    /// </summary>
    /// <param name="token"></param>
    /// <param name="expires"></param>
    public LoginTokenResponse(string token, DateTime expires)
    {
        this.Token = token;
        this.Expires = expires;
    }
}
