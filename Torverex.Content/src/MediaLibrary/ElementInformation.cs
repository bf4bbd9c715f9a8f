namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Texts of the content model (ElementInformation); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class ElementInformation
    {
        public static readonly string ExitCodePath = "Exit Code Path";

        public static readonly string ParentIdPath = "Parent Id Path";
    }
}
