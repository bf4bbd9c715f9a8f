/*
 * One discovery procedure: Process runs it, and StateMachine exposes the discovery state behind
 * it.
 */
using Torverex.Devices.Rdm.StateMachine;

namespace Torverex.Devices.Rdm.Logic.DiscoveryTypes
{
	internal interface IDiscoveryType
	{
		void Process();

		RdmDiscoveryStateBase StateMachine { get; }
	}
}
