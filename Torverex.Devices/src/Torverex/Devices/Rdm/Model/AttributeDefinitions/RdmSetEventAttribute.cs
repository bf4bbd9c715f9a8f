/*
 * Models a set command as an attribute that carries no data: Invoke only raises a change
 * notification through the run-time model, so listeners act on the call itself. All value getters
 * return null, Clone copies only identity and timestamp, and Dispose and RevertValue do nothing.
 */
namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using Torverex.Contracts.Rdm;
    using Torverex.Devices.Rdm.Model.RunTimeModel;

    public class RdmSetEventAttribute : RdmAttributeBase
    {
        public RdmSetEventAttribute(string identifier, IRdmRunTimeModel model, RdmElement parent, DateTime lastChange)
            : base(identifier, model, parent, lastChange, false, null)
        {

        }

        public override void Dispose()
        {
        }

        public override Type GetValueType()
        {
            return typeof(RdmSetEventAttribute);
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
            return new RdmSetEventAttribute(Identifier, RdmRunTimeModel, newParent, LastChange);
        }

        /// <summary>
        /// Unlike the sensor-record and reset events, this leaves ValueState as it is; the cast
        /// throws InvalidCastException unless the model is a concrete RdmRunTimeModel.
        /// </summary>
        public void Invoke()
        {
            ((RdmRunTimeModel)RdmRunTimeModel).FireAttributeChanged(this, false);
        }

        internal override bool UpdateFromAttribute(RdmAttributeBase a)
        {
            // Returns true only when the other attribute reports the same value type, i.e. it is
            // also a set event.
            return string.Equals(a.GetValueType(), GetValueType());
        }

        internal override void RevertValue()
        {
        }
    }
}
