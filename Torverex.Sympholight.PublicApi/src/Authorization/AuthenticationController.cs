/*
 * Issues signed JWT bearer tokens to callers whose username and password one of the injected
 * authorization providers accepts, and serves the current root CA certificate for download. Login
 * wraps the body credentials, waits 100 ms, then asks each provider in turn. The first claim set
 * it gets back is signed with HMAC-SHA256, using the key from JwtAuthenticationServices.GetKey,
 * and returned with an expiry 60 minutes ahead. If no provider accepts, the response is 401 with a
 * Bearer challenge. The certificate endpoint returns 404 while the publisher holds no data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torverex.DistributedData.NetCore;
using Torverex.Fundamentals.UserManagement;
using Torverex.Sympholight.PublicApi.Properties;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using ICredentials = Torverex.Fundamentals.UserManagement.ICredentials;

namespace Torverex.Sympholight.PublicApi.Authorization;

/// <summary>
/// Login into the Sympholight REST API.
/// </summary>
[ApiController]
[Route("api/auth")]
public sealed class AuthenticationController : Controller
{
    /// <summary>
    /// Create a new instance of <see cref="AuthenticationController"/>.
    /// </summary>
    /// <param name="userAuthorizationProviders">User authorization providers.</param>
    /// <param name="configuration">MS .NET Configuration</param>
    /// <param name="rootCertificatePublisher">Root certificate publisher</param>
    public AuthenticationController(IEnumerable<IUserAuthorization> userAuthorizationProviders, IConfiguration configuration, RootCertificatePublisher rootCertificatePublisher)
    {
        // The providers are copied once into an array, so the login loop walks a fixed order, and
        // that order sets priority.
        _userAuthorizationProviders = userAuthorizationProviders.ToArray();
        this._configuration = configuration;
        this._rootCertificatePublisher = rootCertificatePublisher;
    }

    [HttpPost("login")]
    [AllowAnonymous]
    [Produces("application/json")]
    [ProducesResponseType(typeof(LoginTokenResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 400)]
    [ProducesResponseType(typeof(ApiResponse), 401)]
    public async Task<IActionResult> Login([FromBody] LoginData data)
    {
        // A body that binds to nothing arrives as null and gets a 400 instead of reaching the
        // credential check.
        if (data is null)
        {
            return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
        }

        ICredentials credentials = new UsernameAndPasswordCredentials(data.Username, data.Password);

        // Every attempt waits here before any provider is asked, whether it ends in a token or a
        // 401.
        await Task.Delay(100);

        // The loop returns at the first provider whose claims are not null, so later providers are
        // never asked; an empty but non-null claim set still counts as accepted.
        for (int i = 0; i < _userAuthorizationProviders.Length; ++i)
        {
            IEnumerable<System.Security.Claims.Claim>? claims =
                _userAuthorizationProviders[i].VerifyCredentials(credentials);
            if (claims is not null)
            {
                // GetKey reads WebServer:JwtSigningKey and falls back to the static Key when that
                // setting is empty; tokens signed with one key fail validation against another.
                SigningCredentials signingCredentials =
                    new SigningCredentials(JwtAuthenticationServices.GetKey(_configuration), SecurityAlgorithms.HmacSha256);

                // Local time: a login at 14:00 yields 15:00, and the same value goes into both the
                // token expiry and the response's Expires.
                DateTime expirationTime = DateTime.Now.AddMinutes(LoginExpirationInMinutes);

                JwtSecurityToken token = new JwtSecurityToken(
                    issuer: JwtAuthenticationServices.JwtValidIssuer,
                    audience: JwtAuthenticationServices.JwtValidAudience,
                    claims: claims,
                    expires: expirationTime,
                    signingCredentials: signingCredentials);
                return new JsonResult(new LoginTokenResponse(new JwtSecurityTokenHandler().WriteToken(token),
                    expirationTime)) { StatusCode = 200 };
            }
        }

        // Set before returning 401 so clients learn the expected scheme is Bearer.
        HttpContext.Response.Headers["WWW-Authenticate"] = "Bearer";

        return ApiResponse.ResultFromMessage(401, Resources.LoginErrorInvalidCredentials);
    }
    [HttpGet("rootCertificate")]
    [AllowAnonymous]
    [Produces("application/x-x509-ca-cert", "application/json")]
    [ProducesResponseType(typeof(FileContentResult), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    public IActionResult GetRootCertificate()
    {
        byte[]? content = _rootCertificatePublisher.CurrentRootCertificateData;
        // Null means no certificate is published yet, which is reported as a 404 JSON message
        // instead of an empty file.
        if (content is null)
        {
            return ApiResponse.ResultFromMessage(404, Resources.RootCertificateNotFound);
        }

        IActionResult result = new FileContentResult(content, "application/x-x509-ca-cert")
        {
            // Required for CA installation on e.g. iOS devices
            FileDownloadName = "root-ca.cer"
        };
        return result;
    }

    private const int LoginExpirationInMinutes = 60;
    private readonly IConfiguration _configuration;
    private static readonly IPAddress _localhostV4MappedToV6 = IPAddress.Parse("::ffff:127.0.0.1");
    private readonly RootCertificatePublisher _rootCertificatePublisher;
    private readonly IUserAuthorization[] _userAuthorizationProviders;
}
