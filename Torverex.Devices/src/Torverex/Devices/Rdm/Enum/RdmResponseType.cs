/*
 * Byte RDM response types by position, from Acknowledge as 0 to AcknowledgeOverflow as 3.
 */
namespace Torverex.Devices.Rdm.Enum
{
	internal enum RdmResponseType : byte
	{
		Acknowledge,
		AcknowledgeTimer,
		NoAcknowledge,
		AcknowledgeOverflow
	}
}
