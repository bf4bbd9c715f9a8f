namespace Torverex.Content.Model.Animation
{
    /// <summary>
    /// Texts of the content model (ContentClassIDs); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class ContentClassIDs
    {
        public static readonly string KeyFrameAnimationBaseClass = "TORVEREX.KeyFrameAnimationBaseClass";

        public static readonly string LinearAnimation = "TORVEREX.LinearAnimation";

        public static readonly string SplineAnimation = "TORVEREX.SplineAnimation";

        public static readonly string StepAnimation = "TORVEREX.StepAnimation";
    }
}
