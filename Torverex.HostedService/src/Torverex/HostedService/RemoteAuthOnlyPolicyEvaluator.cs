/*
 * Replaces the default authorization policy evaluator. When
 * WebServer:SkipAuthenticationForLocalhost is true, loopback callers are treated as an
 * authenticated administrator. One ticket is built once, holding a name claim from
 * WebServer:AdminUsername (default "admin") and the Administrator role. AuthenticateAsync returns
 * this ticket for loopback addresses, and AuthorizeAsync recognises it by reference and grants
 * access without checking the policy. All other requests go through the base evaluator.
 */
using System;
using System.Net;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Torverex.HostedService {
  // This can be used if same logic is need across multiple endpoints. I prefer [DisableLocalAuth] or [Authorize("RemoteAuthOnlyPolicy")] on core controllers (rest services).
  public sealed class RemoteAuthOnlyPolicyEvaluator : PolicyEvaluator {
    /// <summary>
    /// IPv4 loopback as it appears on a dual-stack socket. Without it, a local IPv4 client reaching
    /// such a socket would not match IPAddress.Loopback.
    /// </summary>
    private static readonly IPAddress _localhostV4MappedToV6 = IPAddress.Parse("::ffff:127.0.0.1");

    private readonly bool _enableLocalNoAuth;
    private readonly AuthenticationTicket _localCallerTicket;

    public RemoteAuthOnlyPolicyEvaluator(IAuthorizationService authorization, IConfiguration configuration) : base(authorization) {
      ClaimsPrincipal principal = new();
			
			principal.AddIdentity(new ClaimsIdentity(new Claim[] {
				new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", configuration.GetValue("WebServer" + ConfigurationPath.KeyDelimiter + "AdminUsername", "admin")),
				new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "Administrator")
			}));

      this._localCallerTicket = new(principal, new(), JwtBearerDefaults.AuthenticationScheme);
			this._enableLocalNoAuth = configuration.GetValue("WebServer" + ConfigurationPath.KeyDelimiter + "SkipAuthenticationForLocalhost", false);
    }

    public override async Task<AuthenticateResult> AuthenticateAsync(AuthorizationPolicy policy, HttpContext context) {
      // The static Equals compares addresses by value, and a null RemoteIpAddress matches none of
      // them.
      if (this._enableLocalNoAuth && (Equals(context.Connection.RemoteIpAddress, IPAddress.IPv6Loopback) || Equals(context.Connection.RemoteIpAddress, IPAddress.Loopback) || Equals(context.Connection.RemoteIpAddress, _localhostV4MappedToV6))) {
        return await Task.FromResult(AuthenticateResult.Success(this._localCallerTicket));
      }

      return await base.AuthenticateAsync(policy, context);
    }

    public override async Task<PolicyAuthorizationResult> AuthorizeAsync(AuthorizationPolicy policy, AuthenticateResult authenticationResult, HttpContext context, object? resource) {
			// Comparing by reference means only the ticket issued above is let through. A real
			// token with the same claims still goes through policy evaluation.
			if (this._enableLocalNoAuth && ReferenceEquals(authenticationResult.Ticket, this._localCallerTicket)) {
				return await Task.FromResult(PolicyAuthorizationResult.Success());
			}

      return await base.AuthorizeAsync(policy, authenticationResult, context, resource);
    }
	}
}
