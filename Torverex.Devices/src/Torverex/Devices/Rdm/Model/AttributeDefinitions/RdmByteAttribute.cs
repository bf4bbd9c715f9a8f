namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Base;
    using RunTimeModel;

    /// <summary>
    /// Attribute for access to RDM parameter of type byte
    /// </summary>
    internal sealed class RdmByteAttribute : RdmAttribute<byte>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RdmByteAttribute" /> class.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="model">The model.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="value">The value.</param>
        /// <param name="lastChange">The last change.</param>
        /// <param name="linkedAttributes">The linked attributes.</param>
        public RdmByteAttribute(
            string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            byte value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<byte>> linkedAttributes = null)
            : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
            
        }

        /// <summary>
        /// Returns the base64 value.
        /// </summary>
        /// <returns></returns>
        public override String GetBase64TextValue()
        {
            // The invariant culture keeps the encoded number stable across machines, unlike
            // GetTextValue which uses the current culture.
            return this.Value.ToString(CultureInfo.InvariantCulture).ToBase64();
        }

        /// <summary>
        /// Returns the string value.
        /// </summary>
        /// <returns></returns>
        public override String GetTextValue()
        {
            // Formatted with the current culture, so it may differ from the text inside the base64
            // form.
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
            return new RdmByteAttribute(
                this.Identifier, this.RdmRunTimeModel, newParent, 
                this.Value, this.LastChange, this.IsHiddenElement, this.LinkedAttributes);
        }
    }
}
