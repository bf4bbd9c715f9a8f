namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections.Generic;
    using Base;
    using RunTimeModel;

    /// <summary>
    /// Attribute for access to RDM parameter of type RdmDataType
    /// </summary>
    public class RdmComparableAttribute : RdmAttribute<IComparable>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RdmComparableAttribute"/> class.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="model">The model.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="value">The value.</param>
        /// <param name="lastChange">The last change.</param>
        /// <param name="hiddenElement">if set to <c>true</c> [hidden element].</param>
        /// <param name="linkedAttributes">The linked attributes.</param>
        public RdmComparableAttribute(
            string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            IComparable value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<IComparable>> linkedAttributes = null)
            : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        /// <summary>
        /// Returns the base64 value.
        /// </summary>
        /// <returns></returns>
        public override String GetBase64TextValue()
        {
            // A null value encodes as the base64 of an empty string rather than throwing.
            string value = string.Empty;
            if (this.Value != null)
            {
                value = this.Value.ToString();
            }

            return value.ToBase64();
        }

        /// <summary>
        /// Returns the string value.
        /// </summary>
        /// <returns></returns>
        public override String GetTextValue()
        {
            // A null value reads as an empty string, so null and an empty value look the same.
            string value = string.Empty;
            if (this.Value != null)
            {
                value = this.Value.ToString();
            }

            return value;
        }

        /// <summary>
        /// Creates a new Attribute with the parent given.
        /// </summary>
        /// <param name="newParent">The new parent.</param>
        /// <returns></returns>
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // The clone keeps the same value reference, identifier, last change, hidden flag and
            // links, attached to the new parent.
            return new RdmComparableAttribute(this.Identifier, this.RdmRunTimeModel, newParent, this.Value, this.LastChange, this.IsHiddenElement, this.LinkedAttributes);
        }
    }
}
