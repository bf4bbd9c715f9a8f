namespace Torverex.ArtNet.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// A strongly-typed resource class for looking up localized strings of Art-Net (values in Resources.resx).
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
        internal static ResourceManager ResourceManager => resourceMan ??= new ResourceManager("Torverex.ArtNet.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all resource lookups using this strongly typed resource class.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static string ArtNet_Logger => ResourceManager.GetString("ArtNet_Logger", Culture);

        internal static string FoundArtNetDevice => ResourceManager.GetString("FoundArtNetDevice", Culture);

        internal static string LostArtNetDevice => ResourceManager.GetString("LostArtNetDevice", Culture);

        internal static string EnablingArtNetPort => ResourceManager.GetString("EnablingArtNetPort", Culture);

        internal static string DisablingArtNetPort => ResourceManager.GetString("DisablingArtNetPort", Culture);

        internal static string ArtNetDuplicateSubnet => ResourceManager.GetString("ArtNetDuplicateSubnet", Culture);

        internal static string ArtNetIpProgReceived => ResourceManager.GetString("ArtNetIpProgReceived", Culture);
    }
}
