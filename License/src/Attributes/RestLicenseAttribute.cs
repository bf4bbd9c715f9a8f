/*
 * Marker whose required feature defaults to None when no argument is given.
 */
using Torverex.License.Contracts.Internal;

namespace License.Attributes {
    internal class RestLicenseAttribute : GenericLicenseAttribute {
        public RestLicenseAttribute(LicenseOptions licenseOptions = LicenseOptions.None) : base(licenseOptions) {}
    }
}
