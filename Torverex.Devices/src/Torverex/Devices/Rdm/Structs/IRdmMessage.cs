/*
 * Marks RDM messages; its GetType matches object.GetType, so any type that lists the interface
 * satisfies it with no extra member.
 */
namespace Torverex.Devices.Rdm.Structs
{
	internal interface IRdmMessage
	{
		System.Type GetType();
	}
}
