namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections.Generic;
    using Base;
    using Resources;
    using RunTimeModel;

    /// <summary>
    /// Attribute for access to RDM parameter of type DateTime
    /// </summary>
    internal sealed class RdmDateTimeAttribute : RdmAttribute<DateTime>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RdmDateTimeAttribute"/> class.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="model">The model.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="value">The value.</param>
        /// <param name="lastChange">The last change.</param>
        /// <param name="linkedAttributes">The linked attributes.</param>
        public RdmDateTimeAttribute(
            String identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            DateTime value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<DateTime>> linkedAttributes = null)
            : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        /// <summary>
        /// Returns the base64 value.
        /// </summary>
        /// <returns></returns>
        public override String GetBase64TextValue()
        {
            // Formatted with the resource pattern so the encoded date has a fixed layout.
            return this.Value.ToString(Resource.RdmDaytimeFormat).ToBase64();
        }

        /// <summary>
        /// Returns the string value.
        /// </summary>
        /// <returns></returns>
        public override String GetTextValue()
        {
            // The formatted date is used as a format string again, so letters in the result are
            // treated as format specifiers.
            DateTime localTime = this.Value;
            return localTime.ToString(this.Value.ToString(Resource.RdmDaytimeFormat));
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
            return new RdmDateTimeAttribute(
                this.Identifier, this.RdmRunTimeModel, newParent, 
                this.Value, this.LastChange, this.IsHiddenElement, this.LinkedAttributes);
        }
    }
}
