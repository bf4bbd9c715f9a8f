using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;

namespace Torverex.Sympholight.PublicApi.Authorization;

/// <summary>
/// Issuer, audience and key are shared constants. Validation must use the same values, or tokens
/// issued at login will be rejected.
/// </summary>
internal static class JwtAuthenticationServices
{
    internal const string JwtValidIssuer = "Sympholight REST API";
    internal const string JwtValidAudience = "Sympholight REST API Client";

    /// <summary>
    /// The setting that holds the one signing key of every service (the host validates with the same setting).
    /// </summary>
    internal const string JwtSigningKeySetting = "WebServer:JwtSigningKey";

    /// <summary>
    /// HMAC-SHA256 signing uses this symmetric key, so the same bytes both sign and verify every
    /// token. It is the host's placeholder and serves only while no key is set.
    /// </summary>
    internal static readonly SymmetricSecurityKey Key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("REPLACE_WITH_JWT_SIGNING_KEY_OF_AT_LEAST_32_BYTES"));

    /// <summary>
    /// Gets the signing key from the settings (<see cref="JwtSigningKeySetting"/>), else the placeholder <see cref="Key"/>.
    /// </summary>
    internal static SymmetricSecurityKey GetKey(IConfiguration configuration)
    {
        var key = configuration?[JwtSigningKeySetting];

        return string.IsNullOrEmpty(key) ? Key : new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key));
    }
}
