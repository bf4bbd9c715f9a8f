namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections.Generic;
    using Enum;
    using Base;
    using RunTimeModel;

    /// <summary>
    /// Attribute for access to RDM parameter of type byte for PerformSelfTest
    /// </summary>
    public class RdmPerformSelfTestStateAttribute : RdmAttributeBase
    {
        /// <summary>
        /// Holds state and test id directly instead of a generic value, so the base value handling
        /// does not apply.
        /// </summary>
        private RdmSelfTestState _state;
        private byte _testId;

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmPerformSelfTestStateAttribute"/> class.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="model">The model.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="value">The value.</param>
        /// <param name="lastChange">The last change.</param>
        /// <param name="hiddenElement">if set to <c>true</c> [hidden element].</param>
        /// <param name="linkedAttributes">The linked attributes.</param>
        public RdmPerformSelfTestStateAttribute(
            string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            RdmSelfTestState value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttributeBase> linkedAttributes = null)
            : base(identifier, model, parent, lastChange, hiddenElement, linkedAttributes)
        {
            // Test id 0 is the same id PerformTest treats as inactive.
            this.TestId = 0x00;
            this.State = value;
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public RdmSelfTestState State
        {
            get
            {
                return this._state;
            }

            private set
            {
                this._state = value;
            }
        }

        /// <summary>
        /// Gets the test id.
        /// </summary>
        /// <value>
        /// The test id.
        /// </value>
        public byte TestId
        {
            get
            {
                return this._testId;
            }

            private set
            {
                this._testId = value;
            }
        }

        #region Overrides of RdmAttributeBase

        /// <summary>
        /// Returns the base64 value.
        /// </summary>
        /// <returns></returns>
        public override String GetBase64TextValue()
        {
            return this.State.ToString().ToBase64();
        }

        /// <summary>
        /// Returns the string value.
        /// </summary>
        /// <returns></returns>
        public override String GetTextValue()
        {
            return this.State.ToString();
        }

        /// <summary>
        /// Creates a new Attribute with the parent given.
        /// </summary>
        /// <param name="newParent">The new parent.</param>
        /// <returns></returns>
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            return new RdmPerformSelfTestStateAttribute(
                this.Identifier, this.RdmRunTimeModel, newParent, 
                this.State, this.LastChange, this.IsHiddenElement, this.LinkedAttributes);
        }

        /// <summary>
        /// Gets the value type.
        /// </summary>
        /// <value>
        /// The value type.
        /// </value>
        public override Type GetValueType()
        {
            // Returns this attribute type, not the state type, so UpdateFromAttribute compares attribute
            // kinds only.
            return typeof(RdmPerformSelfTestStateAttribute);
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override object GetCurrentValue()
        {
            // No current value is exposed; state and test id are read through their own
            // properties.
            return null;
        }

        /// <summary>
        /// Performs the test.
        /// </summary>
        /// <param name="id">The id.</param>
        public void PerformTest(byte id)
        {
            // Id 0 stops the test and any other id starts one.
            this.State = id == 0x00 ? RdmSelfTestState.Inactive : RdmSelfTestState.Active;
            // Marked unconfirmed before the request so the state shows a pending result until the
            // device answers.
            this.ValueState = RdmValueState.Unconfirmed;
            // The id is stored before the request is started so the request can read it.
            this.TestId = id;
            ((RdmRunTimeModel)this.RdmRunTimeModel).FireAttributeChanged(this, false);
        }

        /// <summary>
        /// Checks if the attribute holds an equal value.
        /// </summary>
        /// <param name="otherAttribute">The other attribute.</param>
        /// <returns></returns>
        internal override bool UpdateFromAttribute(RdmAttributeBase otherAttribute)
        {
            // Any two self test attributes count as equal, whatever their state or test id.
            if (otherAttribute.GetValueType() != this.GetValueType())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set new Attribute prameter
        /// </summary>
        internal override void RevertValue()
        {
        }

        #endregion
    }
}
