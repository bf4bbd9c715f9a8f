namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali
{
    /// <summary>
    /// Limits of the DALI addressing scheme (IEC 62386-102).
    /// </summary>
    public static class DaliAddress
    {
        /// <summary>
        /// Number of scenes a DALI control gear stores (scenes 0 to 15).
        /// </summary>
        public const int NumScenes = 16;
    }
}
