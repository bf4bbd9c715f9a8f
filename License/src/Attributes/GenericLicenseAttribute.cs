/*
 * Common abstract base for the licence markers on methods and classes; it only passes the required
 * feature on to LicenseAttribute.
 */
using System;
using Torverex.License.Contracts.Internal;

namespace License.Attributes {
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false)]
    internal abstract class GenericLicenseAttribute : LicenseAttribute {

        protected GenericLicenseAttribute(LicenseOptions licenseOptions) : base(licenseOptions) {
        }
    }
}
