using System.Collections.Generic;
using System.Security.Claims;

namespace Torverex.Fundamentals.UserManagement;

/// <summary>
/// Credentials a user presents.
/// </summary>
public interface ICredentials {
}

/// <summary>
/// A user name and a password.
/// </summary>
public sealed class UsernameAndPasswordCredentials : ICredentials {
    public UsernameAndPasswordCredentials(string userName, string password) {
        UserName = userName;
        Password = password;
    }

    public string UserName { get; }

    public string Password { get; }
}

/// <summary>
/// Verifies users and manages their passwords.
/// </summary>
public interface IUserAuthorization {
    /// <summary>
    /// Verifies the credentials.
    /// </summary>
    /// <returns>The claims of the user, or null if the credentials are not valid here.</returns>
    IEnumerable<Claim>? VerifyCredentials(ICredentials credentials);

    /// <summary>
    /// Changes the password of the given user.
    /// </summary>
    /// <returns>True if the password was changed.</returns>
    bool ChangePassword(ClaimsPrincipal claimsPrincipal, string newPassword);

    /// <summary>
    /// Offers a temporary administrator password; a provider applies it if it has no password yet.
    /// </summary>
    void SetTemporaryAdminPasswordIfNeeded(string temporaryPassword);
}
