/*
 * Registers JWT bearer authentication that accepts only signed, unexpired tokens carrying the
 * fixed issuer and audience, with five minutes of clock skew allowed. For the given SignalR path
 * prefixes, a token passed in the access_token query string is used as the bearer token. The
 * signing key starts as the built-in Key and can be replaced from configuration when the service
 * collection's options are resolved.
 */
using System;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using IWebHostEnvironment = Microsoft.AspNetCore.Hosting.IWebHostEnvironment;

namespace Torverex.HostedService {
  internal static class JwtAuthenticationServices {
    internal const string JwtValidIssuer = "Sympholight REST API";
    internal const string JwtValidAudience = "Sympholight REST API Client";

    internal static readonly SymmetricSecurityKey Key = new("REPLACE_WITH_JWT_SIGNING_KEY_OF_AT_LEAST_32_BYTES"u8.ToArray());

    /// <summary>
    /// The setting that holds the signing key shared with the token issuers; without it the key above is used.
    /// </summary>
    internal const string JwtSigningKeySetting = "WebServer:JwtSigningKey";

    public static AuthenticationBuilder? AddJwtAuthentication(this IServiceCollection services, params string[]? signalRPaths) {
      AuthenticationBuilder builder = services.AddAuthentication("Bearer").AddJwtBearer(options => {
        options.TokenValidationParameters = new TokenValidationParameters {
          ClockSkew = TimeSpan.FromMinutes(5),
          IssuerSigningKey = Key,
          RequireSignedTokens = true,
          RequireExpirationTime = true,
          ValidateLifetime = true,
          ValidateAudience = true,
          ValidateIssuer = true,
          ValidateIssuerSigningKey = true,
          ValidIssuer = JwtValidIssuer,
          ValidAudience = JwtValidAudience
        };

			  // With no paths given, no events are attached, so only the default token lookup in
			  // the Authorization header applies.
			  if (signalRPaths != null && signalRPaths.Length != 0) {
				  options.Events = new JwtBearerEvents {
					  OnMessageReceived = context => {
						  // Example: with the path "/hub", a request to
						  // /hub/negotiate?access_token=abc sets the token to abc. A request to
						  // /api/x?access_token=abc leaves it unset.
						  var accessTokenValue = context.Request.Query["access_token"];

						  if (!string.IsNullOrEmpty(accessTokenValue)) {
							  for (int i = 0; i < signalRPaths.Length; ++i) {
								  if (context.HttpContext.Request.Path.StartsWithSegments(signalRPaths[i])) {
									  context.Token = accessTokenValue;

									  break;
								  }
							  }
						  }

						  return Task.CompletedTask;
					  }
				  };
			  }
      });
      // Registered after AddJwtBearer, so the configured key replaces the default one.
      services.AddOptions<JwtBearerOptions>("Bearer").Configure<Microsoft.Extensions.Configuration.IConfiguration>((options, configuration) => {
        string? key = configuration[JwtSigningKeySetting];
        if (!string.IsNullOrEmpty(key)) {
          // The setting's text is UTF-8 encoded into the key bytes, so token issuers must sign
          // with the same string encoded the same way.
          options.TokenValidationParameters.IssuerSigningKey = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(key));
        }
      });
      return builder;
    }
  }
}
