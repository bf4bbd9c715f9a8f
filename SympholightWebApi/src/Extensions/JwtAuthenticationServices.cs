using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;

using System.Security.Cryptography;
using System.Text;
using System;

namespace SympholightWebApi.Extensions
{
    internal static class JwtAuthenticationServices
    {
        /// <summary>
        /// The token signing key is built once from a fixed string and shared, so every issued
        /// token and every validation use the same bytes; it is the services' key
        /// (Torverex.HostedService.JwtAuthenticationServices), so their tokens are accepted here.
        /// </summary>
        internal static readonly SymmetricSecurityKey Key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("REPLACE_WITH_JWT_SIGNING_KEY_OF_AT_LEAST_32_BYTES"));

        /// <summary>
        /// The setting that holds the signing key of the services (the host's configuration: e.g.
        /// the environment variable WebServer__JwtSigningKey); without it <see cref="Key"/> is used.
        /// </summary>
        internal const string JwtSigningKeySetting = "WebServer:JwtSigningKey";

        /// <summary>
        /// Gets the signing key from the settings (<see cref="JwtSigningKeySetting"/>), else <see cref="Key"/>.
        /// </summary>
        internal static SymmetricSecurityKey GetKey(IConfiguration configuration)
        {
            var key = configuration?[JwtSigningKeySetting];
            return string.IsNullOrEmpty(key) ? Key : new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key));
        }

        public static void AddJwtAuthentication(this IServiceCollection services)
        {
            // Registers "Bearer" as the default scheme, so the [Authorize] checks and the upload
            // authorization below rely on it.
            services.AddAuthentication("Bearer").AddJwtBearer(options =>
            {
                // Tokens must be signed, carry an expiry and match both issuer and audience
                // exactly; expiry is accepted up to five minutes late.
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ClockSkew = TimeSpan.FromMinutes(5),
                    IssuerSigningKey = Key,
                    RequireSignedTokens = true,
                    RequireExpirationTime = true,
                    ValidateLifetime = true,
                    ValidateAudience = true,
                    ValidateIssuer = true,
                    ValidateIssuerSigningKey = true,
                    ValidIssuer = "Sympholight REST API",
                    ValidAudience = "Sympholight REST API Client"
                };
            });
            // The configured key replaces the placeholder, as the services do.
            services.AddOptions<JwtBearerOptions>("Bearer").Configure<IConfiguration>((options, configuration) => options.TokenValidationParameters.IssuerSigningKey = GetKey(configuration));
        }

        public static IApplicationBuilder UseJwtAuthentication(this IApplicationBuilder app)
        {
            // Must run before anything that reads HttpContext.User, such as the licence check and
            // the upload handler.
            app.UseAuthentication();
            return app;
        }
    }
}
