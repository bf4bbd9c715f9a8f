using System;
using System.Security.Cryptography;
using System.Text;
using Torverex.Contracts.Internal;

namespace SympholightCore.AppConfiguration
{
    /// <summary>
    /// Checks logins against the administrator account of the core settings, whose password is
    /// kept as the Base64 form of its 20-byte SHA-1 hash.
    /// </summary>
    public sealed class UserAuthorization : IUserAuthorization
    {
        private const string DefaultUsername = "admin";

        private readonly ISympholightConfigurationInternal _configuration;

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="configuration">Core settings holding user name and password hash.</param>
        public UserAuthorization(ISympholightConfigurationInternal configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration");

            _configuration = configuration;
        }

        /// <inheritdoc/>
        /// <remarks>Without a password in the settings every login is refused. An empty user name
        /// in the settings stands for "admin".</remarks>
        public bool VerifyCredentials(string username, string password)
        {
            if (string.IsNullOrEmpty(_configuration.Password) || password == null)
                return false;

            string expectedUsername = string.IsNullOrEmpty(_configuration.Username) ? DefaultUsername : _configuration.Username;
            if (!string.Equals(username, expectedUsername, StringComparison.Ordinal))
                return false;

            byte[] expected;
            try
            {
                expected = Convert.FromBase64String(_configuration.Password);
            }
            catch (FormatException)
            {
                return false;
            }

            return CryptographicOperations.FixedTimeEquals(expected, GetPasswordHash(password));
        }

        /// <inheritdoc/>
        public string CalculatePasswordHash(string password)
        {
            return Convert.ToBase64String(GetPasswordHash(password));
        }

        /// <inheritdoc/>
        public byte[] GeneratePasswordHash()
        {
            return RandomNumberGenerator.GetBytes(20);
        }

        /// <inheritdoc/>
        public byte[] GetPasswordHash(string password)
        {
            return SHA1.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty));
        }
    }
}
