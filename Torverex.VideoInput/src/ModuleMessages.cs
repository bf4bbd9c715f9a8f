namespace Torverex.VideoInput
{
    /// <summary>
    ///   Strongly-typed access to the strings of ModuleMessages.resx.
    /// </summary>
    internal static class ModuleMessages
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Torverex.VideoInput.ModuleMessages", typeof(ModuleMessages).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string VideoInputModuleName => ResourceManager.GetString("VideoInputModuleName", Culture);

        internal static string VideoInputEngineName => ResourceManager.GetString("VideoInputEngineName", Culture);

        internal static string TestCardName => ResourceManager.GetString("TestCardName", Culture);

        internal static string VideoFrameGeneratorName => ResourceManager.GetString("VideoFrameGeneratorName", Culture);

    }
}
