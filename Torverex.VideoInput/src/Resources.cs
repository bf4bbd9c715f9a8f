namespace Torverex.VideoInput
{
    /// <summary>
    ///   Strongly-typed access to the strings of Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Torverex.VideoInput.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string SystemModelAttributeDescripton_VideoCapture_CaptureFormat => ResourceManager.GetString("SystemModelAttributeDescripton_VideoCapture_CaptureFormat", Culture);

        internal static string SystemModelAttributeDescripton_VideoCapture_Identifier => ResourceManager.GetString("SystemModelAttributeDescripton_VideoCapture_Identifier", Culture);

        internal static string SystemModelAttributeDescripton_VideoNetworkStream_Ip => ResourceManager.GetString("SystemModelAttributeDescripton_VideoNetworkStream_Ip", Culture);

    }
}
