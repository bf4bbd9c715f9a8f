namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Base;
    using RunTimeModel;

    /// <summary>
    /// Attribute for access to RDM parameter of type short
    /// </summary>
    internal sealed class RdmInt16Attribute : RdmAttribute<short>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RdmInt16Attribute" /> class.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="model">The model.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="value">The value.</param>
        /// <param name="lastChange">The last change.</param>
        /// <param name="linkedAttributes">The linked attributes.</param>
        public RdmInt16Attribute(
            string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            short value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<short>> linkedAttributes = null)
            : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        /// <summary>
        /// Returns the base64 value.
        /// </summary>
        /// <returns></returns>
        public override String GetBase64TextValue()
        {
            // The invariant culture keeps the encoded number stable across machines, for example
            // -5 stays "-5".
            return this.Value.ToString(CultureInfo.InvariantCulture).ToBase64();
        }

        /// <summary>
        /// Returns the string value.
        /// </summary>
        /// <returns></returns>
        public override String GetTextValue()
        {
            // Formatted with the current culture, so the sign may differ from the base64 form.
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
            return new RdmInt16Attribute(
                this.Identifier, this.RdmRunTimeModel, newParent, 
                this.Value, this.LastChange, this.IsHiddenElement, this.LinkedAttributes);
        }
    }
}
