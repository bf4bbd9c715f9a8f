using System.Reflection;

namespace Torverex.License.Contracts.Internal
{
    /// <summary>
    /// Answers whether the installed licence covers a feature of an API.
    /// </summary>
    public interface ILicenseManager
    {
        /// <summary>
        /// Throws when the licence does not cover the feature that the method (or else its class)
        /// is marked with through a <see cref="LicenseAttribute"/>; an unmarked method passes.
        /// </summary>
        /// <param name="api">The interface the method is called through.</param>
        /// <param name="methodBase">The calling method.</param>
        void CheckMethodLicense(LicenseApi api, MethodBase methodBase);

        /// <summary>
        /// Tells whether the licence covers the feature on the given interface.
        /// </summary>
        bool HasLicense(LicenseApi api, LicenseOptions option);
    }
}
