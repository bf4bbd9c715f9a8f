using Torverex.Devices.Rdm.StateMachine;

namespace Torverex.Devices.Rdm.Logic.DiscoveryTypes
{
    /// <summary>
    /// Only drives the port's current discovery state. It has no scheduler, no timeout and no
    /// switching logic of its own.
    /// </summary>
    class StandardDiscoveryType : IDiscoveryType
    {
        private readonly RdmPortDevice _portDevice;

        public StandardDiscoveryType(RdmDiscoveryStateBase discoveryState, RdmPortDevice portDevice)
        {
            // The state machine is injected, so this type can wrap any discovery state.
            StateMachine = discoveryState;
            _portDevice = portDevice;
        }

        /// <summary>
        /// The StateMachine property is used by the DiscoveryTypeContext to recognize 
        /// which state the current discoveryType links to.
        /// </summary>
        public RdmDiscoveryStateBase StateMachine { get; }

        /// <summary>
        /// The Process method is used to process the StandardDiscoveryType.
        /// </summary>
        public void Process()
        {
            // Each call advances the state machine by one step.
            _portDevice.Context.ProcessState();
        }
    }
}
