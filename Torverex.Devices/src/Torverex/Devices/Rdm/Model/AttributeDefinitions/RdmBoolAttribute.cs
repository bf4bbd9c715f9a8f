namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Base;
    using RunTimeModel;

    /// <summary>
    /// Attribute for access to RDM parameter of type bool
    /// </summary>
    internal sealed class RdmBoolAttribute : RdmAttribute<bool>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RdmBoolAttribute" /> class.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="model">The model.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="value">The value.</param>
        /// <param name="lastChange">The last change.</param>
        /// <param name="linkedAttributes">The linked attributes.</param>
        public RdmBoolAttribute(
            string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            bool value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<bool>> linkedAttributes = null)
            : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
            
        }

        /// <summary>
        /// Returns the base64 value.
        /// </summary>
        /// <returns></returns>
        public override String GetBase64TextValue()
        {
            // The invariant culture keeps the encoded text stable across machines, unlike
            // GetTextValue which uses the current culture.
            return this.Value.ToString(CultureInfo.InvariantCulture).ToBase64();
        }

        /// <summary>
        /// Returns the string value.
        /// </summary>
        /// <returns></returns>
        public override String GetTextValue()
        {
            // Uses the current culture, so this may differ from the text inside the base64 form.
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
            return new RdmBoolAttribute(
                this.Identifier, this.RdmRunTimeModel, newParent, 
                this.Value, this.LastChange, this.IsHiddenElement, this.LinkedAttributes);
        }
    }
}
