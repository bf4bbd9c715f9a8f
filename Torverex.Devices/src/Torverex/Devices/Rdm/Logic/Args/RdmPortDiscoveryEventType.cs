/*
 * Tells whether an RDM port event marks the start or the completion of discovery.
 */
namespace Torverex.Devices.Rdm.Logic.Args
{
	internal enum RdmPortDiscoveryEventType
	{
		DiscoveryStarted,
		DiscoveryCompleted
	}
}
