#region

using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model.RunTimeModel;

#endregion

namespace Torverex.Devices.Rdm.RdmRequests
{
    /// <summary>
    ///     Instant request to query a updated sensor value from a device for the given
    ///     <see cref="IRdmInstantRequest.RdmParameterId" />, <see cref="RdmModelElementId" /> and
    ///     <see cref="SensorIndex" />
    /// </summary>
    /// <seealso cref="IRdmInstantRequest" />
    internal sealed class RdmInstantSensorValueRequest : IRdmInstantRequest
    {
        #region object initialization and disposal

        /// <summary>
        /// Like the plain instant request, plus a sensor index so that one request targets a single
        /// sensor of the element. All three values are fixed here. The byte index limits sensors to
        /// 0–255.
        /// </summary>
        public RdmInstantSensorValueRequest(RdmParameterId pid, RdmModelElementId id, byte sensorIndex)
        {
            RdmParameterId = pid;
            RdmModelElementId = id;
            SensorIndex = sensorIndex;
        }

        #endregion

        #region properties

        public RdmParameterId RdmParameterId { get; }
        public RdmModelElementId RdmModelElementId { get; }

        /// <summary>
        ///     Sensor id to point to a specific <see cref="Model.RunTimeModel.RdmSensorElement" />
        /// </summary>
        public byte SensorIndex { get; }

        #endregion
    }
}
