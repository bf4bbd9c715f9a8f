namespace Torverex.Devices.Rdm.AbstractionLayer
{
    /// <summary>
    /// Constants of the RDM specification (ANSI E1.20).
    /// </summary>
    internal static class RdmConstants
    {
        /// <summary>
        /// First manufacturer specific parameter id.
        /// </summary>
        public const ushort ManufacturerPidsFirst = 0x8000;

        /// <summary>
        /// Last manufacturer specific parameter id.
        /// </summary>
        public const ushort ManufacturerPidsLast = 0xFFDF;
    }
}
