namespace Torverex.Devices.Contracts.Internal.Interfaces.Rdm
{
    /// <summary>
    /// Immutable class containing information of devices connected to the physical DMX controller
    /// </summary>
    public class RdmDeviceInfo
    {
        /// <summary>
        /// Holds only the RDM identifier; the arrays and identifier are exposed as given.
        /// </summary>
        private readonly RdmIdentifier _identifier;
        
        public RdmDeviceInfo(RdmIdentifier identifier)
        {
            this._identifier = identifier;
        }

        public RdmIdentifier Identifier => this._identifier;
    }
}
