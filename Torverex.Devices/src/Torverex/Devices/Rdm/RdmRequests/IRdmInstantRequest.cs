/*
 * Names the RDM parameter and the model element that an instant request is for.
 */
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.RdmRequests
{
	internal interface IRdmInstantRequest
	{
		RdmParameterId RdmParameterId { get; }
		RdmModelElementId RdmModelElementId { get; }
	}
}
