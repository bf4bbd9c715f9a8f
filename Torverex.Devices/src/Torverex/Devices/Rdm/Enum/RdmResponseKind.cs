/*
 * Byte kind of an RDM response: Timeout 0, Discovery 1, Collision 2, Normal 3.
 */
namespace Torverex.Devices.Rdm.Enum
{
	internal enum RdmResponseKind : byte
	{
		Timeout = 0,
		Discovery,
		Collision,
		Normal
	}
}
