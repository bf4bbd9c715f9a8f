namespace SympholightCore.Workflow.Blocks.Endpoints.Model
{
    /// <summary>
    /// Values the Glass Touch runtime blocks share with their block types.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The number of buttons of a Glass Touch T6 (and T6R); the button ports are numbered from 1.
        /// </summary>
        public const int GlassTouchT6NumberOfButtons = 6;
    }
}
