/*
 * Models a sensor-record command as an attribute with no value of its own. RecordSensors stores
 * the requested sensor index, marks the attribute Unconfirmed and raises a change notification
 * through the run-time model, so listeners treat the call as an event. All value getters return
 * null, and Dispose and RevertValue do nothing.
 */
namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using Torverex.Contracts.Rdm;
    using Torverex.Devices.Rdm.Model.RunTimeModel;

    public class RdmRecordSensorEventAttribute : RdmAttributeBase
    {
        /// <summary>
        /// Stays 0 until RecordSensors runs; Clone does not carry it over, so a clone starts at 0.
        /// </summary>
        private byte recordedSensorIndex;

        public RdmRecordSensorEventAttribute(string identifier, IRdmRunTimeModel model, RdmElement parent, DateTime lastChange)
            : base(identifier, model, parent, lastChange, false, null)
        {
        }

        public override void Dispose()
        {
        }

        public byte RecordedSensorIndex
        {
            get { return recordedSensorIndex; }
            private set
            {
                recordedSensorIndex = value;
            }
        }

        public override Type GetValueType()
        {
            return typeof(RdmRecordSensorEventAttribute);
        }

        public override string GetBase64TextValue()
        {
            return null;
        }

        public override string GetTextValue()
        {
            return null;
        }

        public override object GetCurrentValue()
        {
            return null;
        }

        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            return new RdmRecordSensorEventAttribute(Identifier, RdmRunTimeModel, newParent, LastChange);
        }

        /// <summary>
        /// The index and state are set before the notification so listeners reading
        /// RecordedSensorIndex see the new index; the cast throws InvalidCastException unless the
        /// model is a concrete RdmRunTimeModel.
        /// </summary>
        public void RecordSensors(byte sensorIndex)
        {
            RecordedSensorIndex = sensorIndex;
            ValueState = Torverex.Devices.Rdm.Enum.RdmValueState.Unconfirmed;
            ((RdmRunTimeModel)RdmRunTimeModel).FireAttributeChanged(this, false);
        }

        internal override bool UpdateFromAttribute(RdmAttributeBase a)
        {
            // Returns true only when the other attribute reports the same value type, i.e. it is
            // also a sensor-record event; nothing is copied from it.
            return string.Equals(a.GetValueType(), GetValueType());
        }

        internal override void RevertValue()
        {
        }
    }
}
