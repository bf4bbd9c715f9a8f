namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Base;
    using Contracts.Internal.Interfaces.Rdm;
    using RunTimeModel;

    /// <summary>
    /// Attribute for access to RDM parameter of type bool[]
    /// </summary>
    internal sealed class RdmArrayOfBoolAttribute : RdmAttribute<BitArray>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RdmArrayOfBoolAttribute" /> class.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="model">The model.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="value">The value.</param>
        /// <param name="lastChange">The last change.</param>
        /// <param name="linkedAttributes">The linked attributes.</param>
        public RdmArrayOfBoolAttribute(
            string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            BitArray value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<BitArray>> linkedAttributes = null)
            : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        /// <summary>
        /// Builds from raw bytes; the placeholder BitArray sized by byte count is replaced right
        /// after by the converted bits. A null array throws before conversion.
        /// </summary>
        internal RdmArrayOfBoolAttribute(
            string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            byte[] value, 
            DateTime lastChange,
            bool hiddenElement = false)
            : base(identifier, model, parent, new BitArray(value.Length), lastChange, hiddenElement)
        {
            // The bit count follows ByteConversion.ToBitArray, not the byte length used for the
            // placeholder.
            Value = Logic.ByteConversion.ToBitArray(value);
        }

        /// <summary>
        /// Returns the base64 value.
        /// </summary>
        /// <returns></returns>
        public override String GetBase64TextValue()
        {
            return this.GetTextValue().ToBase64();
        }

        /// <summary>
        /// Returns the string value.
        /// </summary>
        /// <returns></returns>
        public override String GetTextValue()
        {
            // Produces text like "True,False,True"; an empty array gives an empty string.
            String textValues = "";
            foreach (bool textValue in this.Value)
            {
                textValues += String.Format("{0},", textValue);
            }

            // Drops the separator left after the last element.
            return textValues.TrimEnd(',');
        }

        /// <summary>
        /// Creates a new Attribute with the parent given.
        /// </summary>
        /// <param name="newParent">The new parent.</param>
        /// <returns></returns>
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // The same BitArray instance is passed on, so the clone and the original share one
            // value object.
            return new RdmArrayOfBoolAttribute(
                this.Identifier, this.RdmRunTimeModel, newParent, 
                this.Value, this.LastChange, this.IsHiddenElement, this.LinkedAttributes);
        }

        /// <summary>
        /// Parses the XML element.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="runTimeModel">The runTimeModel.</param> 
        /// <param name="parentElement">The parent.</param>
        /// <param name="textValues">The value as string.</param>
        /// <param name="lastChange">The last change.</param>
        /// <returns></returns>
        internal static RdmArrayOfBoolAttribute Parse(string identifier, RdmRunTimeModel runTimeModel, RdmElement parentElement, String textValues, DateTime lastChange)
        {
            try
            {
                // Empty entries are dropped, so "True,,False" yields two bits and an empty string
                // yields a zero length array.
                string[] convertValues = textValues.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                BitArray values = new BitArray(convertValues.Length);

                for (int i = 0; i < convertValues.Length; i++)
                {
                    // Accepts "True" or "False" in any case; any other text throws and is caught
                    // below.
                    values[i] = Convert.ToBoolean(convertValues[i]);
                }

                return new RdmArrayOfBoolAttribute(identifier, runTimeModel, parentElement, values, lastChange);
            }
            catch (Exception)
            {
                // Any parse failure, including null input, is reported as null rather than an
                // exception.
                return null;
            }
        }
    }
}
