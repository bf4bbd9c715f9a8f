/*
 * Holds the active discovery scheme for a port. InitDiscovery stores the scheme, enables its state
 * machine's send queue and installs that state machine as the port's. Refresh forwards to the
 * stored scheme and does nothing until InitDiscovery has been called.
 */
using Torverex.Devices.Abstract.Rdm.Internal.Client;
using Torverex.Devices.Abstract.Rdm.Internal.Controller.Discovery;
using Torverex.Devices.Abstract.Rdm.Internal.Controller.Discovery.Schemes;

namespace Torverex.Devices.Abstract.Rdm.Internal.Controller
{
    internal sealed class RdmDiscoveryController
    {
        private readonly RdmPortContext m_Context;

        private RdmDiscoveryBase m_DiscoveryType;

        public RdmDiscoveryBase DiscoveryType
        {
            get
            {
                return m_DiscoveryType;
            }
            private set
            {
                m_DiscoveryType = value;
            }
        }

        public RdmDiscoveryController(RdmPortContext context)
        {
            m_Context = context;
        }

        public void InitDiscovery(RdmDiscoveryBase discoveryType)
        {
            DiscoveryType = discoveryType;
            // The scheme's send queue is enabled before its state machine is handed to the port.
            discoveryType.StateMachine.EnableSendqueue();
            m_Context.SetRdmPortStateMachine(discoveryType.StateMachine);
        }

        public void Refresh()
        {
            DiscoveryType?.Refresh();
        }
    }
}
