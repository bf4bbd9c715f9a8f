namespace Torverex.DistributedData.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// A strongly-typed resource class for looking up localized strings of Distributed Data (values in Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static ResourceManager ResourceManager => resourceMan ??= new ResourceManager("Torverex.DistributedData.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all resource lookups using this strongly typed resource class.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static string RepositoryInconsistency_MethodInvokeError => ResourceManager.GetString("RepositoryInconsistency_MethodInvokeError", Culture);

        internal static string RepositoryInconsistency_DataTypeMismatch => ResourceManager.GetString("RepositoryInconsistency_DataTypeMismatch", Culture);

        internal static string RepositoryInconsistency_PropertyTypeMismatch => ResourceManager.GetString("RepositoryInconsistency_PropertyTypeMismatch", Culture);

        internal static string RepositoryInconsistency_VersionMismatch => ResourceManager.GetString("RepositoryInconsistency_VersionMismatch", Culture);

        internal static string RepositoryInconsistency_UnknownObjectType => ResourceManager.GetString("RepositoryInconsistency_UnknownObjectType", Culture);

        internal static string ObjectReferenceRepositoryMismatch => ResourceManager.GetString("ObjectReferenceRepositoryMismatch", Culture);
    }
}
