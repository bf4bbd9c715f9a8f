using System.Text;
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
    /// HMAC-SHA256 signing uses this symmetric key, so the same bytes both sign and verify every
    /// token.
    /// </summary>
    internal static readonly SymmetricSecurityKey Key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("<JWT_SIGNING_KEY_PLACEHOLDER_AT_LEAST_32_BYTES_LONG>"));
}
