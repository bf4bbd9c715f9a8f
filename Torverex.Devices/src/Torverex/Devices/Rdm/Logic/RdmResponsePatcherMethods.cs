/*
 * Holds response fix-ups that RdmResponsePreProcessor applies to replies from specific fixtures.
 */
namespace Torverex.Devices.Rdm.Logic
{
    using Torverex.Devices.Rdm.Model;
    using Torverex.Devices.Rdm.Structs;

    internal static class RdmResponsePatcherMethods
    {
        #region public methods

        /// <summary>
        /// For unicast requests, sets the response's source UID to the request's destination and
        /// hands back, through ref, a new response that keeps payload, port, length, kind and
        /// packet ID. Broadcast requests and other struct types leave the response untouched.
        /// </summary>
        public static void PatchSpaceCannonFixtureResponse(RdmRequest request, ref RdmResponse response)
        {
            if (response.MessageStruct is RdmMessage message)
            {
                if (!request.RequestStruct.Destination.IsBroadcast())
                {
                    // Responses to unicast-request should be sourced from destination-uid
                    message.Source = request.RequestStruct.Destination;
                    response = new RdmResponse(message, response.PayloadBytes, response.SourcePort, response.DataLength, response.ResponseKind, response.PacketId);
                }
            }
        }

        #endregion
    }
}
