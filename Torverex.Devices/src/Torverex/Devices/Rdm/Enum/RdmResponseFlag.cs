/*
 * Ushort flag on an RDM response, with Ok as 0 and Timeout as 1.
 */
namespace Torverex.Devices.Rdm.Enum
{
	internal enum RdmResponseFlag : ushort
	{
		Ok = 0,
		Timeout = 1
	}
}
