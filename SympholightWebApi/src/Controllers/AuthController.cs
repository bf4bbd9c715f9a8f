/*
 * Issues a signed bearer token for a username and password. Login rejects a null body, asks the
 * injected user authorization service to verify the credentials, and then builds a JWT. The token
 * carries the caller's name and a fixed role, is signed with a key that JwtAuthenticationServices
 * reads from configuration, and expires LoginExpirationInMinutes later. The encoded token is
 * returned together with that expiry time.
 */
using License.Attributes;
using Torverex.Contracts.Internal;
using Torverex.License.Contracts.Internal;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using NSwag.Annotations;
using SympholightWebApi.Entities;
using SympholightWebApi.Extensions;
using SympholightWebApi.Properties;
using SympholightWebApi.ResponseCodes;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;

namespace SympholightWebApi.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    [RestLicense(LicenseOptions.None)]
    public class AuthController : Controller
    {
        /// <summary>
        /// Lifetime of each issued token. For example, a login at 10:00 local time gives a token
        /// and a response that both say 11:00.
        /// </summary>
        private const int LoginExpirationInMinutes = 60;

        /// <summary>
        /// Decides whether a username and password pair is valid; Login issues no token unless this
        /// returns true.
        /// </summary>
        private readonly IUserAuthorization _userAuthorization;
        /// <summary>
        /// Passed to JwtAuthenticationServices.GetKey on every login to obtain the signing key, so
        /// the key is read per request rather than cached here.
        /// </summary>
        private readonly IConfiguration _configuration;

        public AuthController(IUserAuthorization userAuthorization, IConfiguration configuration)
        {
            _userAuthorization = userAuthorization;
            _configuration = configuration;
        }

        /// <summary>
        /// Get the login token.
        /// </summary>
        /// <returns>Http Response Code</returns>
        [HttpPost]
        [Route("login")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(LoginTokenResponse))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiResponse), Description = "Invalid client request.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, typeof(ApiResponse), Description = "Username or password is incorrect.")]
        public IActionResult Login([FromBody] Login user)
        {
            // A null bound body gets a 400 before any credential lookup, so VerifyCredentials
            // never sees a null user.
            if (user == null)
            {
                return new ApiBadRequest(Resources.InvalidClientRequest);
            }

            // VerifyCredentials hashes the password itself and compares it with the stored hash.
            if (!_userAuthorization.VerifyCredentials(user.Username, user.Password))
            {
                // Wrong username and wrong password give the same 401 message, so the response
                // does not reveal which part failed.
                return new ApiUnauthorized(new ApiResponse(Resources.UsernameOrPasswordIsIncorrect));
            }

            // Tokens are signed with HMAC-SHA256 using the shared JwtAuthenticationServices key (the
            // configured one, else the placeholder); validation must use the same key and
            // algorithm or every token is rejected.
            var signingCredentials = new SigningCredentials(JwtAuthenticationServices.GetKey(_configuration), SecurityAlgorithms.HmacSha256);
            // Name comes straight from the request, and every caller who logs in gets the same
            // fixed "User" role.
            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.Name, user.Username),
                new Claim(ClaimTypes.Role, "User")
            };
            // This single value goes both into the token and into the response, so the expiry
            // reported to the client matches the token's own.
            var expiration = DateTime.Now.AddMinutes(LoginExpirationInMinutes);
            // Issuer and audience are literal strings here, so any validation that checks them
            // must expect exactly these values.
            var tokenOptions = new JwtSecurityToken("Sympholight REST API",
                "Sympholight REST API Client",
                claims,
                expires: expiration,
                signingCredentials: signingCredentials);
            // Produces the compact header.payload.signature form that clients send back as a
            // bearer token.
            var tokenString = new JwtSecurityTokenHandler().WriteToken(tokenOptions);
            return Ok(new LoginTokenResponse(tokenString, expiration));
        }
    }
}
