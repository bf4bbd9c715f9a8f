/*
 * Models a device-reset command as an attribute with no value of its own. ExecuteReset stores the
 * requested reset kind, marks the attribute Unconfirmed and raises a change notification through
 * the run-time model, which listeners handle as an event. All value getters return null, and
 * Dispose and RevertValue do nothing.
 */
namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using Torverex.Contracts.Rdm;
    using Torverex.Devices.Rdm.Enum;
    using Torverex.Devices.Rdm.Model.RunTimeModel;

    public class RdmResetDeviceEventAttribute : RdmAttributeBase
    {
        /// <summary>
        /// Holds the default RdmResetDevice value until ExecuteReset runs; Clone does not carry it
        /// over.
        /// </summary>
        private RdmResetDevice resetType;

        public RdmResetDeviceEventAttribute(string identifier, IRdmRunTimeModel model, RdmElement parent, DateTime lastChange)
            : base(identifier, model, parent, lastChange, false, null)
        {
        }

        public override void Dispose()
        {
        }

        public RdmResetDevice ResetType
        {
            get { return resetType; }
            private set
            {
                resetType = value;
            }
        }

        public override Type GetValueType()
        {
            return typeof(RdmResetDeviceEventAttribute);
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
            return new RdmResetDeviceEventAttribute(Identifier, RdmRunTimeModel, newParent, LastChange);
        }

        /// <summary>
        /// ResetType and ValueState are set before the notification so listeners see the requested
        /// kind; the cast throws InvalidCastException unless the model is a concrete
        /// RdmRunTimeModel.
        /// </summary>
        public void ExecuteReset(RdmResetDevice resetType)
        {
            ResetType = resetType;
            ValueState = Torverex.Devices.Rdm.Enum.RdmValueState.Unconfirmed;
            ((RdmRunTimeModel)RdmRunTimeModel).FireAttributeChanged(this, false);
        }

        internal override bool UpdateFromAttribute(RdmAttributeBase a)
        {
            // Returns true only when the other attribute reports the same value type, i.e. it is
            // also a reset event; nothing is copied from it.
            return string.Equals(a.GetValueType(), GetValueType());
        }

        internal override void RevertValue()
        {
        }
    }
}
