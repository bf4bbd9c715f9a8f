/*
 * Writes the request's destination device id into DSP parameters carried by a response, unless
 * that destination is a broadcast address.
 */
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Logic
{
	internal static class RdmCallbacks
	{
		public static void DspCallback(RdmRequest request, ref RdmResponse response)
		{
			if (response.MessageStruct is RdmDspParameters rdmDspParameters && !request.RequestStruct.DestinationDeviceId.IsBroadcast())
			{
				rdmDspParameters.ResponderDeviceId = request.RequestStruct.DestinationDeviceId;
				// The change is kept by building a new RdmResponse with the other fields copied
				// and assigning it through the ref parameter.
				response = new RdmResponse(rdmDspParameters, response.PayloadBytes, response.SourcePort, response.DataLength, response.ResponseKind, response.PacketId);
			}
		}
	}
}
