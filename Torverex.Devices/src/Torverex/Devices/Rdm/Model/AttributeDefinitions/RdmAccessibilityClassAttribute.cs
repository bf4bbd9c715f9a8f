namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections.Generic;
    using Base;
    using Enum;
    using RunTimeModel;

    /// <summary>
    /// Attribute for access to RDM parameter
    /// </summary>
    public class RdmAccessibilityClassAttribute : RdmAttribute<RdmAccessibilityClass>
    {
        /// <summary>
        /// Always created as a hidden element; the flag is fixed to true and not offered as a
        /// parameter.
        /// </summary>
        public RdmAccessibilityClassAttribute(
            string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            RdmAccessibilityClass value, 
            DateTime lastChange,
            IEnumerable<RdmAttribute<RdmAccessibilityClass>> linkedAttributes = null)
            : base(identifier, model, parent, value, lastChange, true, linkedAttributes)
        { }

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
            return this.Value.ToString();
        }

        /// <summary>
        /// Creates a new Attribute with the parent given.
        /// </summary>
        /// <param name="newParent">The new parent.</param>
        /// <returns></returns>
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // The clone keeps identifier, value, last change and links but is attached to the new
            // parent.
            return new RdmAccessibilityClassAttribute(this.Identifier, this.RdmRunTimeModel, newParent, this.Value, this.LastChange, this.LinkedAttributes);
        }
    }
}
