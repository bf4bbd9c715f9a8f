#region

using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model.RunTimeModel;

#endregion

namespace Torverex.Devices.Rdm.RdmRequests
{
    /// <summary>
    ///     Instant request to query a updated value from a device for the given <see cref="IRdmInstantRequest.RdmParameterId" /> and
    ///     <see cref="RdmModelElementId" />
    /// </summary>
    /// <seealso cref="IRdmInstantRequest" />
    internal sealed class RdmInstantRequest : IRdmInstantRequest
    {
        #region object initialization and disposal

        /// <summary>
        /// Pairs a parameter id with the model element whose value it refreshes. Both are fixed at
        /// construction and exposed read-only.
        /// </summary>
        public RdmInstantRequest(RdmParameterId pid, RdmModelElementId id)
        {
            RdmParameterId = pid;
            RdmModelElementId = id;
        }

        #endregion

        #region properties

        public RdmParameterId RdmParameterId { get; }
        public RdmModelElementId RdmModelElementId { get; }

        #endregion
    }
}
