namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// Lists all possible kinds of network port configurations.
    /// </summary>
    public enum NetworkPortConfiguration : byte
    {
        /// <summary>
        /// Dynamic Host Configuration Protocol client
        /// </summary>
        DhcpClient = 1,

        /// <summary>
        /// Using a static IP address
        /// </summary>
        Static,

        /// <summary>
        /// Automatic DHCP request if DHCP is available, using link local profile otherwise.
        /// </summary>
        /// <remarks>
        /// This alternative is not broadly supported but often seen in Apple and Linux devices today.
        /// </remarks>
        AutoDhcp
    }
}
