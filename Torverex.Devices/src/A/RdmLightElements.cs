/*
 * Two immutable command objects deriving from VKA. One pairs an RDM parameter id with the model
 * element it targets, and the sensor variant adds a byte sensor index. Every field is set once in
 * the constructor and exposed only through read-only properties.
 */
using Torverex.Devices.Configuration;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace A
{
    internal sealed class RdmParameterCommand : VKA
    {
        #region Fields
        private readonly RdmParameterId parameterId;
        private readonly RdmModelElementId modelElementId;
        #endregion

        #region Constructors

        public RdmParameterCommand(RdmParameterId command, RdmModelElementId itemId)
        {
            parameterId = command;
            modelElementId = itemId;
        }
        #endregion

        #region Properties

        public RdmParameterId RdmParameterId => parameterId;
        public RdmModelElementId RdmModelElementId => modelElementId;
        #endregion
    }
    internal sealed class RdmSensorParameterCommand : VKA
    {
        #region Fields

        private readonly RdmParameterId parameterId;
        private readonly RdmModelElementId modelElementId;
        /// <summary>
        /// Stored exactly as given; the constructor does no range check against the element's
        /// sensors.
        /// </summary>
        private readonly byte sensorIndex;
        #endregion

        #region Constructors
        public RdmSensorParameterCommand(RdmParameterId command, RdmModelElementId itemId, byte sensorIndex)
        {
            parameterId = command;
            modelElementId = itemId;
            this.sensorIndex = sensorIndex;
        }
        #endregion

        #region Properties
        public RdmParameterId RdmParameterId => parameterId;
        public RdmModelElementId RdmModelElementId => modelElementId;
        public byte SensorIndex => sensorIndex;
        #endregion
    }
}
