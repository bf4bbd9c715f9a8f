/*
 * Rewrites a canned response so it looks as if it came from the device the request addressed. This
 * only happens for a non-broadcast request whose response carries a TimingPreamble; the preamble's
 * SourceUid is then set to the request's destination.
 */
using A;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Client.Entity
{
    internal static class HardCodedResponses
    {
        public static void AnswerAsAddressedDevice(RdmRequest request, ref RdmResponse response)
        {
            var retVal = response.MessageStruct;
            if (retVal is TimingPreamble)
            {
                var responseStruct = (TimingPreamble) retVal;
                if (!request.RequestStruct.DestinationUid.IsBroadcast())
                {
                    responseStruct.SourceUid = request.RequestStruct.DestinationUid; // answer as the addressed device
                    // A new RdmResponse, with every other field carried over, replaces the
                    // caller's response through the ref parameter.
                    response = new RdmResponse(responseStruct, response.PayloadBytes, response.SourcePort, response.DataLength, response.ResponseKind, response.PacketId);
                }
            }
        }
    }
}
