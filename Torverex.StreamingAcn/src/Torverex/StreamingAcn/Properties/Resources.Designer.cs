namespace Torverex.StreamingAcn.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// A strongly-typed resource class for looking up localized strings of Streaming ACN (values in Resources.resx).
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
        internal static ResourceManager ResourceManager => resourceMan ??= new ResourceManager("Torverex.StreamingAcn.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all resource lookups using this strongly typed resource class.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static string StreamingAcn_Logger => ResourceManager.GetString("StreamingAcn_Logger", Culture);

        internal static string EnablingStreamingAcnPort => ResourceManager.GetString("EnablingStreamingAcnPort", Culture);

        internal static string DisablingStreamingAcnPort => ResourceManager.GetString("DisablingStreamingAcnPort", Culture);

        internal static string StreamingAcnDuplicateSubnet => ResourceManager.GetString("StreamingAcnDuplicateSubnet", Culture);
    }
}
