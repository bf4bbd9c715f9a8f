#region Using Directives

using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.UserManagement;
using Torverex.Sympholight.Backend.Properties;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using WebServer = Torverex.DistributedData.NetCore.WebServerOptions;

#endregion

namespace Torverex.Sympholight.Backend;

/// <summary>
/// The module verifies user credentials.
/// </summary>
[SingletonService(new[] { typeof(UserNameAuthorization), typeof(IUserAuthorization) })]
internal sealed class UserNameAuthorization : IUserAuthorization, IDisposable
{
    #region members

    // Prepended as text before UTF-8 encoding. Changing it makes every hash already stored under
    // AdminPassword stop matching.
    private const string
        Salt =
            "63 eb 57 44 2a 69 6e 0e bd fc b6 d4 70 9f 93 12";

    private readonly ILogger _logger;
    private readonly IConfiguration _configuration;
    private readonly InstanceRepositoryPool _localRepositoryPool;
    private readonly IInstanceInformationProvider _instanceInformationProvider;

    // Shared by all callers, so every use must go through the lock in GetPasswordHashBytes.
    private readonly HashAlgorithm
        _passwordHash = new SHA256Managed(); // Important: does not represent multi-threading support

    #endregion

    #region constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="UserNameAuthorization"/> class.
    /// </summary>
    /// <param name="loggerFactory">Service for providing a logger.</param>
    /// <param name="configuration">The configuration.</param>
    /// <param name="localRepositoryPool">The local repository pool.</param>
    /// <param name="instanceInformationProvider">The instance information provider.</param>
    public UserNameAuthorization(ILoggerFactory loggerFactory, IConfiguration configuration,
        InstanceRepositoryPool localRepositoryPool, IInstanceInformationProvider instanceInformationProvider)
    {
        _logger = loggerFactory.CreateLogger(Resources.UserAuth_Logger);
        _configuration = configuration;
        _localRepositoryPool = localRepositoryPool;
        _instanceInformationProvider = instanceInformationProvider;
        _passwordHash.Initialize();
    }

    #endregion

    #region finalizer

    /// <summary>
    /// Disposes the service and its activities.
    /// </summary>
    public void Dispose()
    {
        // After this, computing a hash on the disposed instance throws ObjectDisposedException.
        _passwordHash.Dispose();
    }

    #endregion

    #region Implementation of IUserAuthorization

    /// <summary>
    /// Verifies the validity of user credentials.
    /// </summary>
    /// <param name="credentials">The user credentials.</param>
    /// <returns>Associated claims of the user.</returns>
    public IEnumerable<Claim>? VerifyCredentials(ICredentials credentials)
    {
        // Username and password must be provided.
        if (credentials is not UsernameAndPasswordCredentials usernameCredentials)
        {
            // Other credential types are not handled here; null means the caller is not
            // authenticated.
            return null;
        }

        // Rejecting an empty user name keeps it from matching an unset AdminUsername, which reads
        // as the empty default.
        if (string.IsNullOrEmpty(usernameCredentials.UserName) ||
            string.IsNullOrEmpty(usernameCredentials.Password))
        {
            return null;
        }

        // Check whether user can be identified by provided credentials.
        // Provided username is checked against configured user name.
        // If okay, the provided password is checked against stored password hash.
        // This implies that no unencrypted password is ever stored.
        if (usernameCredentials.UserName == _configuration.GetValue(
                nameof(WebServer) + ConfigurationPath.KeyDelimiter + nameof(WebServer.AdminUsername),
                string.Empty) &&
            GetPasswordHash(usernameCredentials.Password) == _configuration.GetValue(
                nameof(WebServer) + ConfigurationPath.KeyDelimiter + nameof(WebServer.AdminPassword), string.Empty))
        {
            // User admin has role "Administrator".
            return
            [
                new Claim(ClaimTypes.Name, usernameCredentials.UserName),
                new Claim(ClaimTypes.Role, "Administrator")
            ];
        }

        // Does not represent a valid user.
        return null;
    }

    /// <summary>
    /// Changes the password for the given user.
    /// </summary>
    /// <param name="claimsPrincipal">The given user.</param>
    /// <param name="newPassword">The new password.</param>
    /// <returns><c>True</c> if password change has been successful, <c>false</c> otherwise.</returns>
    public bool ChangePassword(ClaimsPrincipal claimsPrincipal, string newPassword)
    {
        // An empty new password is refused, so ChangePassword never stores the hash of an empty
        // password.
        if (claimsPrincipal == null || string.IsNullOrEmpty(newPassword))
        {
            // Wrong method usage.
            return false;
        }

        // Check whether user can be identified by provided credentials.
        // Provided username is checked against configured user name.
        var currentUserName = claimsPrincipal.FindFirst(ClaimTypes.Name)?.Value;

        // Ordinal, matching the == comparison in VerifyCredentials. An empty name is rejected so
        // it cannot match an unset AdminUsername.
        if (string.IsNullOrEmpty(currentUserName) || !string.Equals(_configuration.GetValue(
                nameof(WebServer) + ConfigurationPath.KeyDelimiter + nameof(WebServer.AdminUsername), string.Empty),
                currentUserName,
                StringComparison.Ordinal))
        {
            // If the current user can not be determined or is not the configured user, then the change is rejected.
            return false;
        }

        // Save new password hash replacing existing hash in memory and persistent.
        _localRepositoryPool.PublishConfigureInstance(_instanceInformationProvider.InstanceId,
            _instanceInformationProvider.InstanceType,
            nameof(WebServer) + ConfigurationPath.KeyDelimiter + nameof(WebServer.AdminPassword), false,
            new[] { GetPasswordHash(newPassword) });
        return true;
    }

    /// <summary>
    /// Set temporary admin password, if user name for admin is known and password is empty.
    /// </summary>
    /// <param name="password">The (temporary) password.</param>
    public void SetTemporaryAdminPasswordIfNeeded(string password)
    {
        // Runs only when a user name is configured and no hash is stored, so an existing password
        // is never replaced.
        if (!string.IsNullOrEmpty(_configuration.GetValue(
                nameof(WebServer) + ConfigurationPath.KeyDelimiter + nameof(WebServer.AdminUsername), string.Empty))
            && string.IsNullOrEmpty(_configuration.GetValue(
                nameof(WebServer) + ConfigurationPath.KeyDelimiter + nameof(WebServer.AdminPassword), string.Empty)))
        {
            // The warning is written before the root check below, so it also appears when the
            // password cannot be set.
            _logger.LogWarning(Resources.AdminTempPasswordNotification, password);

            // Only a configuration root exposes providers that can be written, so otherwise
            // nothing is set.
            if (_configuration is not IConfigurationRoot configurationRoot)
            {
                return;
            }
            
            // Changes only the configuration in memory and not persistently. Thus it is a temporary password.
            // It is set in the provider that gives the current empty value, so no later provider shadows it.
            var key = nameof(WebServer) + ConfigurationPath.KeyDelimiter + nameof(WebServer.AdminPassword);
            (configurationRoot.Providers.LastOrDefault(provider => provider.TryGet(key, out _)) ?? configurationRoot.Providers.FirstOrDefault())?.Set(
                key,
                GetPasswordHash(password));
        }
    }

    /// <summary>
    /// Calculates the password hash for the given password.
    /// </summary>
    /// <param name="password">The given password.</param>
    /// <returns>The hash code of the given password.</returns>
    public string GetPasswordHash(string password)
    {
        // SHA-256 gives 32 bytes, which become 44 Base64 characters. AdminPassword holds this
        // text, and it is compared as a string.
        return Convert.ToBase64String(GetPasswordHashBytes(password));
    }

    /// <summary>
    /// Calculates the password hash for the given password.
    /// </summary>
    /// <param name="password">The given password.</param>
    /// <returns>The hash code of the given password.</returns>
    public byte[] GetPasswordHashBytes(string password)
    {
        // ComputeHash and the read of Hash must stay in one lock, or another thread could replace
        // the hash between them.
        lock (_passwordHash)
        {
            // A null password hashes the same as an empty one.
            var salted = Salt + (password ?? string.Empty); // concatenate
            _passwordHash.ComputeHash(Encoding.UTF8.GetBytes(salted));
            var hash = _passwordHash.Hash;
            if (hash != null)
            {
                var result = new byte[hash.Length];
                // The caller gets its own array.
                Array.Copy(hash, result, hash.Length);
                return result;
            }

            return Array.Empty<byte>();
        }
    }

    #endregion
}
