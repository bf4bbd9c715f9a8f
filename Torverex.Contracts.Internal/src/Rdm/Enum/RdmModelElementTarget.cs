namespace Torverex.Contracts.Internal.Rdm.Enum
{
    /// <summary>
    /// Depth of a topology address, from the controller down to a sub-device.
    /// </summary>
    public enum RdmModelElementTarget
    {
        Controller,
        Port,
        RootDevice,
        SubDevice,

        /// <summary>
        /// Above the controllers: the whole topology.
        /// </summary>
        All
    }
}
