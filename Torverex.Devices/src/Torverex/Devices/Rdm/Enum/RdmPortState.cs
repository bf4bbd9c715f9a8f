/*
 * Names the steps of an RDM port by position: Send 0, WaitResponse 1, ProcessResponse 2, Retry 3.
 */
namespace Torverex.Devices.Rdm.Enum
{
	internal enum RdmPortState
	{
		Send,
		WaitResponse,
		ProcessResponse,
		Retry
	}
}
