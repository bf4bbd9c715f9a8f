/*
 * Applies HTTP Basic authentication to requests whose path falls under the configured route, and
 * passes every other request straight to the next delegate. Inside the route, a request goes
 * through without checking credentials in two cases: local no-auth is enabled and the connection's
 * local address is a loopback address, in which case it carries a fixed administrator principal;
 * or the endpoint has allow-anonymous metadata, in which case it goes through unchanged. Otherwise
 * the Authorization header is decoded into a user name and password and offered to each
 * authorization provider in order, and the first provider that returns claims supplies the user.
 * Every other outcome ends the response with 401 and a Basic challenge.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using Torverex.Fundamentals.UserManagement;
using Microsoft.AspNetCore.Authorization;

namespace Torverex.HostedService
{

    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal sealed class BasicAuthenticationMiddleware
    {

        /// <summary>
        /// This is the IPv4 loopback address as it appears on a dual-stack socket, so a local IPv4
        /// client on an IPv6 listener still counts as local.
        /// </summary>
        private static readonly IPAddress _localhostV4MappedToV6 = IPAddress.Parse("::ffff:127.0.0.1");
        private readonly RequestDelegate _request;
        private readonly IUserAuthorization[] _userAuthorizationProviders;
        private readonly bool _enableLocalNoAuth;
        private readonly string _route;
        /// <summary>
        /// Built once and shared by every local bypass request: the name comes from
        /// WebServer:AdminUsername, defaulting to "admin", and the role is Administrator.
        /// </summary>
        private readonly ClaimsPrincipal _localAdminClaimsPrincipal;

        public BasicAuthenticationMiddleware(RequestDelegate requestDelegate, IEnumerable<IUserAuthorization> userAuthorizations, IConfiguration configuration, string route)
        {
            _request = requestDelegate ?? throw new ArgumentNullException(nameof(requestDelegate));
            // The array order sets precedence, because the first provider that accepts the
            // credentials wins.
            _userAuthorizationProviders = userAuthorizations.ToArray();
            // Defaults to false, so the loopback bypass only works when the configuration turns it
            // on.
            _enableLocalNoAuth = configuration.GetValue("WebServer:SkipAuthenticationForLocalhost", false);
            _route = route;

            _localAdminClaimsPrincipal = new ClaimsPrincipal();
            _localAdminClaimsPrincipal.AddIdentity(new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.Name, configuration.GetValue("WebServer:AdminUsername", "admin")),
                new Claim(ClaimTypes.Role, "Administrator")
            }));
        }

        public async Task InvokeAsync(HttpContext context)
        {
            ArgumentNullException.ThrowIfNull(context);

            // StartsWithSegments matches whole segments: with route "/api", "/api" and "/api/x"
            // match but "/apix" does not.
            if (!context.Request.Path.StartsWithSegments(_route))
            {
                await _request(context);
                return;
            }

            // This compares the address the server accepted the connection on, not the client's
            // remote address.
            if (_enableLocalNoAuth && (
                    Equals(context.Connection.LocalIpAddress, IPAddress.Loopback)
                    || Equals(context.Connection.LocalIpAddress, IPAddress.IPv6Loopback)
                    || Equals(context.Connection.LocalIpAddress, _localhostV4MappedToV6)
                ))
            {

                context.User = _localAdminClaimsPrincipal;
                await _request(context);
                return;
            }

            // GetEndpoint is null when no endpoint has been selected for the request, and then the
            // anonymous check is skipped.
            var endpoint = context.GetEndpoint();
            if (endpoint?.Metadata.GetMetadata<IAllowAnonymous>() is not null)
            {
                await _request(context);
                return;
            }

            if (context.Request.Headers.ContainsKey("Authorization"))
            {
                ClaimsPrincipal? authenticatedPrincipal = null;
                try
                {
                    var authHeader = AuthenticationHeaderValue.Parse(context.Request.Headers["Authorization"]!);
                    var credentialBytes = Convert.FromBase64String(authHeader.Parameter ?? string.Empty);
                    // Splitting into at most two parts keeps colons in the password, so "bob:a:b"
                    // gives "bob" and "a:b".
                    var credentialData = Encoding.UTF8.GetString(credentialBytes).Split(':', 2);

                    // Artificial delay
                    await Task.Delay(100);

                    // Without a colon there is only one element, so indexing [1] throws and the
                    // request falls through to 401, just like a bad header or bad Base64.
                    var authCredentials = new UsernameAndPasswordCredentials(credentialData[0], credentialData[1]);
                    for (var i = 0; i < _userAuthorizationProviders.Length; i++)
                    {
                        // A null return means the provider rejects these credentials, and the loop
                        // moves on to the next provider.
                        var claims = _userAuthorizationProviders[i].VerifyCredentials(authCredentials);
                        if (claims is not null)
                        {
                            authenticatedPrincipal = new ClaimsPrincipal(new ClaimsIdentity(claims));

                            break;
                        }
                    }
                }
                catch { }

                // Stays null on any exception or when no provider accepted the credentials.
                if (authenticatedPrincipal is not null)
                {
                    context.User = authenticatedPrincipal;
                    await _request(context);
                    return;
                }
            }

            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            context.Response.Headers.WWWAuthenticate = $"Basic realm=\"{Properties.Resources.AuthBasicRealm}\", charset=\"UTF-8\"";
            // Completing the response here means the next delegate is never called for a rejected
            // request.
            await context.Response.CompleteAsync();
        }
    }
}
