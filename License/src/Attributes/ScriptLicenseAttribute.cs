/*
 * Marker whose required feature must always be passed, with no default.
 */
using Torverex.License.Contracts.Internal;

namespace License.Attributes {
    internal class ScriptLicenseAttribute : GenericLicenseAttribute {
        public ScriptLicenseAttribute(LicenseOptions licenseOptions) : base(licenseOptions) {}
    }
}
