using System;

namespace Torverex.License.Contracts.Internal
{
    /// <summary>
    /// Marks a method or class as needing the given feature. The licence manager reads every
    /// attribute derived from this one alike; one marker per target, and a method marker takes
    /// precedence over its class's marker.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false)]
    public class LicenseAttribute : Attribute
    {
        public LicenseAttribute(LicenseOptions licenseOptions)
        {
            LicenseOptions = licenseOptions;
        }

        public LicenseOptions LicenseOptions { get; }
    }

    /// <summary>
    /// A <see cref="LicenseAttribute"/> under the name the script API uses.
    /// </summary>
    public sealed class LicenseRequirementAttribute : LicenseAttribute
    {
        public LicenseRequirementAttribute(LicenseOptions licenseOptions) : base(licenseOptions) { }
    }

    /// <summary>
    /// A <see cref="LicenseAttribute"/> under the name the script API uses.
    /// </summary>
    public sealed class LicenseOptionsAttribute : LicenseAttribute
    {
        public LicenseOptionsAttribute(LicenseOptions licenseOptions) : base(licenseOptions) { }
    }

    /// <summary>
    /// A <see cref="LicenseAttribute"/> under the name the script API uses.
    /// </summary>
    public sealed class LicenseOptionAttribute : LicenseAttribute
    {
        public LicenseOptionAttribute(LicenseOptions licenseOptions) : base(licenseOptions) { }
    }

    /// <summary>
    /// A <see cref="LicenseAttribute"/> under the name the script API uses.
    /// </summary>
    public sealed class LicensedApiAttribute : LicenseAttribute
    {
        public LicensedApiAttribute(LicenseOptions licenseOptions) : base(licenseOptions) { }
    }

    /// <summary>
    /// A <see cref="LicenseAttribute"/> under the name the script API uses.
    /// </summary>
    public sealed class LicenseProxyAttribute : LicenseAttribute
    {
        public LicenseProxyAttribute(LicenseOptions licenseOptions) : base(licenseOptions) { }
    }

    /// <summary>
    /// A <see cref="LicenseAttribute"/> under the name the script API uses.
    /// </summary>
    public sealed class ApiLicenseAttribute : LicenseAttribute
    {
        public ApiLicenseAttribute(LicenseOptions licenseOptions) : base(licenseOptions) { }
    }

    /// <summary>
    /// A <see cref="LicenseAttribute"/> under the name the script API uses.
    /// </summary>
    public sealed class TypeShimAttribute : LicenseAttribute
    {
        public TypeShimAttribute(LicenseOptions licenseOptions) : base(licenseOptions) { }
    }

    /// <summary>
    /// A <see cref="LicenseAttribute"/> under the name the script API uses.
    /// </summary>
    public sealed class WORKS_WITH_MINIMUM_LICENSE_TYPEAttribute : LicenseAttribute
    {
        public WORKS_WITH_MINIMUM_LICENSE_TYPEAttribute(LicenseOptions licenseOptions) : base(licenseOptions) { }
    }

    /// <summary>
    /// A <see cref="LicenseAttribute"/> under the name the script API uses.
    /// </summary>
    public sealed class WRMAttribute : LicenseAttribute
    {
        public WRMAttribute(LicenseOptions licenseOptions) : base(licenseOptions) { }
    }

    /// <summary>
    /// A <see cref="LicenseAttribute"/> under the name the script API uses.
    /// </summary>
    public sealed class YLKAttribute : LicenseAttribute
    {
        public YLKAttribute(LicenseOptions licenseOptions) : base(licenseOptions) { }
    }

    /// <summary>
    /// A <see cref="LicenseAttribute"/> under the name the script API uses.
    /// </summary>
    public sealed class NYXAttribute : LicenseAttribute
    {
        public NYXAttribute(LicenseOptions licenseOptions) : base(licenseOptions) { }
    }
}
