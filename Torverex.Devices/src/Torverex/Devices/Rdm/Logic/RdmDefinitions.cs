namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// Fixed values of the RDM protocol (ANSI E1.20).
    /// </summary>
    internal static class RdmDefinitions
    {
        /// <summary>
        /// Start code of RDM frames.
        /// </summary>
        public const byte RdmStartcode = 0xCC;

        /// <summary>
        /// Sub start code of RDM frames.
        /// </summary>
        public const byte RdmSubStartcode = 0x01;

        /// <summary>
        /// Preamble byte of a discovery reply.
        /// </summary>
        public const byte DiscoveryPreamble = 0xFE;

        /// <summary>
        /// Byte that separates the preamble from the encoded unique id of a discovery reply.
        /// </summary>
        public const byte DiscoveryPreambleSeparator = 0xAA;
    }
}
