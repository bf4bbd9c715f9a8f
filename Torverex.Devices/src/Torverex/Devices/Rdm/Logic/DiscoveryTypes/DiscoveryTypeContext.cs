namespace Torverex.Devices.Rdm.Logic.DiscoveryTypes
{
    /// <summary>
    /// Routes a port between discovery types. Only one type is active at a time, and it owns the
    /// port's state machine while it is active.
    /// </summary>
    class DiscoveryTypeContext
    {
        private readonly RdmPortDevice _portDevice;

        public DiscoveryTypeContext(RdmPortDevice portDevice)
        {
            _portDevice = portDevice;
        }

        public IDiscoveryType DiscoveryType { get; private set; }

        /// <summary>
        /// This method sets the discovery type the context should use.
        /// </summary>
        /// <param name="discoveryType">The discovery type which should be used.</param>
        public void SetDiscoveryType(IDiscoveryType discoveryType)
        {
            // The state is reset before it is handed to the port context, so a type that was used
            // before starts again from its initial state.
            DiscoveryType = discoveryType;
            discoveryType.StateMachine.ResetState();
            _portDevice.Context.SetState(discoveryType.StateMachine);
        }
        
        /// <summary>
        /// This method processes the current Discovery state.
        /// </summary>
        public void ProcessDiscovery()
        {
            // Does nothing until a discovery type has been set.
            DiscoveryType?.Process();
        }

    }
}
