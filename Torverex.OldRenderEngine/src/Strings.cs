namespace Torverex.OldRenderEngine
{
    /// <summary>
    /// Display texts of the engine (readable resource keys, each text worded from its key).
    /// </summary>
    internal static class Strings
    {
        /// <summary>Name of the engine module of the DMX testing tool.</summary>
        internal static string TestingToolDmxRenderer_ContentRenderer => "Testing Tool Content Renderer";
    }
}
