namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections.Generic;
    using RunTimeModel;
    using Structs;

    /// <summary>
    /// Attribute for access to RDM parameter of type lockstat
    /// </summary>
    public class RdmLockStateEventAttribute : RdmAttribute<RdmLockState>
    {
        public RdmLockStateEventAttribute(
            String identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            RdmLockState value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<RdmLockState>> linkedAttributes = null)
            : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        { }

        /// <summary>
        /// Starts from state 0 with PIN 0 until a state change is requested.
        /// </summary>
        public RdmLockStateEventAttribute(
            String identifier,
            IRdmRunTimeModel model,
            RdmElement parent,
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<RdmLockState>> linkedAttributes = null)
            : this(identifier, model, parent, new RdmLockState(0, 0), lastChange, hiddenElement, linkedAttributes)
        { }

        /// <summary>
        /// Returns number of stats that are supported
        /// </summary>
        public byte LockStateCount
        {
            get
            {
                // Reads the supported state count from the sibling count attribute; missing or
                // not a byte attribute gives 0.
                var attribute = this.Parent.GetAttribute(RdmStaticDefs.CountKey) as RdmAttribute<byte>;
                if (attribute == null)
                {
                    return 0;
                }

                return attribute.Value;
            }
        }

        /// <summary>
        /// Gets the current state.
        /// </summary>
        public byte LockState
        {
            get
            {
                return this.Value.LockState;
            }
        }

        /// <summary>
        /// Returns the base64 value.
        /// </summary>
        /// <returns></returns>
        public override String GetBase64TextValue()
        {
            // A lock change is an action rather than a stored value, so no text form is produced.
            return null;
        }

        /// <summary>
        /// Returns the string value.
        /// </summary>
        /// <returns></returns>
        public override String GetTextValue()
        {
            return null;
        }

        /// <summary>
        /// Creates a new Attribute with the parent given.
        /// </summary>
        /// <param name="newParent">The new parent.</param>
        /// <returns></returns>
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // The clone starts again from the default state; the current state and PIN are not
            // copied.
            return new RdmLockStateEventAttribute(this.Identifier, this.RdmRunTimeModel, newParent, this.LastChange, this.IsHiddenElement, this.LinkedAttributes);
        }

        /// <summary>
        /// Changes the state of the lock.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="pin">The pin.</param>
        public bool ChangeLockState(byte state, ushort pin)
        {
            // Validate value range
            if (pin > 9999 || state > LockStateCount)
            {
                // A PIN above 9999 or a state above the supported count is rejected without a
                // request. With a count of 3, states 0 to 3 pass.
                return false;
            }

            // Update attribute
            this.SetValue(new RdmLockState(state, pin), true);

            // True only means the value was handed on, not that the device accepted it.
            return true;
        }
    }
}
