namespace Torverex.Content
{
    /// <summary>
    /// Texts of the content model (ContentPropertyCategories); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class ContentPropertyCategories
    {
        public static readonly string AnimationSpec = "Animation Spec";

        public static readonly string Configuration = "Configuration";

        public static readonly string RunSpecification = "Run Specification";

        public static readonly string Target = "Target";

        public static readonly string TargetPropertyId = "Target Property Id";
    }
}
