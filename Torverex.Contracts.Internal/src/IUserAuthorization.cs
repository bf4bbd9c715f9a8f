namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// This interface describes the component responsible for user authentication and authorization
    /// </summary>
    public interface IUserAuthorization
    {
        /// <summary>
        /// Checks the given username and password against the current admin username and password.
        /// </summary>
        /// <param name="username">The username to check.</param>
        /// <param name="password">The password to check.</param>
        /// <returns>True if both credentials are valid.</returns>
        bool VerifyCredentials( string username, string password );

        /// <summary>
        /// Generates the credential for the given password.
        /// </summary>
        /// <param name="password">The password to generate the password hash for.</param>
        /// <returns>The generated password hash.</returns>
        string CalculatePasswordHash( string password );

        /// <summary>
        /// Generates a random 20-byte password hash.
        /// </summary>
        /// <returns>The generated password hash.</returns>
        byte[] GeneratePasswordHash();

        /// <summary>
        /// Gets the password hash for a password.
        /// </summary>
        /// <param name="password">The password to generate the hash for.</param>
        /// <returns>A byte array containing 20 bytes.</returns>
        byte[] GetPasswordHash( string password );
    }
}
