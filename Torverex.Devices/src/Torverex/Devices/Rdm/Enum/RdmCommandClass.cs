/*
 * Byte codes of the RDM command classes; each response is its request plus one, so Get 0x20 pairs
 * with GetResponse 0x21.
 */
namespace Torverex.Devices.Rdm.Enum
{
	internal enum RdmCommandClass : byte
	{
		Timeout = 0,
		Discovery = 0x10,
		DiscoveryResponse,
		Get = 0x20,
		GetResponse,
		Set = 0x30,
		SetResponse
	}
}
