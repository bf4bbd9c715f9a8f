namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections.Generic;
    using Base;
    using Enum;
    using RunTimeModel;

    /// <summary>
    /// Attribute for access to RDM parameter of type RdmDataType
    /// </summary>
    internal sealed class RdmDataTypeAttribute : RdmAttribute<RdmDataType>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RdmDataTypeAttribute" /> class.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="model">The model.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="value">The value.</param>
        /// <param name="lastChange">The last change.</param>
        /// <param name="linkedAttributes">The linked attributes.</param>
        public RdmDataTypeAttribute(
            string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            RdmDataType value, 
            DateTime lastChange,
            IEnumerable<RdmAttribute<RdmDataType>> linkedAttributes = null)
            : base(identifier, model, parent, value, lastChange, true, linkedAttributes)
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
            // Always hidden, since the constructor fixes the hidden flag; only links and value are
            // carried over.
            return new RdmDataTypeAttribute(this.Identifier, this.RdmRunTimeModel, newParent, this.Value, this.LastChange, this.LinkedAttributes);
        }
    }
}
