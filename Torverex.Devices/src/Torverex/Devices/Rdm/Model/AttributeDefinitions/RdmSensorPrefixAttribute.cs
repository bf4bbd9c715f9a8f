namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections.Generic;
    using Enum;
    using Base;
    using RunTimeModel;

    /// <summary>
    /// Attribute for access to RDM parameter of type RdmSensorPrefix
    /// </summary>
    internal sealed class RdmSensorPrefixAttribute : RdmAttribute<RdmSensorPrefix>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RdmSensorPrefixAttribute" /> class.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="model">The model.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="value">The value.</param>
        /// <param name="lastChange">The last change.</param>
        /// <param name="linkedAttributes">The linked attributes.</param>
        public RdmSensorPrefixAttribute(
            string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            RdmSensorPrefix value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<RdmSensorPrefix>> linkedAttributes = null)
            : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        /// <summary>
        /// Returns the base64 value.
        /// </summary>
        /// <returns></returns>
        public override String GetBase64TextValue()
        {
            // The enum name, not its number, is encoded, so renaming an enum member changes the
            // stored text.
            return this.Value.ToString().ToBase64();
        }

        /// <summary>
        /// Returns the string value.
        /// </summary>
        /// <returns></returns>
        public override String GetTextValue()
        {
            // Returns the enum name; numeric values without a name appear as digits.
            return this.Value.ToString();
        }

        /// <summary>
        /// Creates a new Attribute with the parent given.
        /// </summary>
        /// <param name="newParent">The new parent.</param>
        /// <returns></returns>
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // The clone keeps identifier, value, last change, hidden flag and links but is
            // attached to the new parent.
            return new RdmSensorPrefixAttribute(
                this.Identifier, this.RdmRunTimeModel, newParent, 
                this.Value, this.LastChange, this.IsHiddenElement, this.LinkedAttributes);
        }
    }
}
