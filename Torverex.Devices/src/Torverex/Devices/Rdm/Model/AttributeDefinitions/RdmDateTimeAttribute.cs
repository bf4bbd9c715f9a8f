/*
 * Stores a DateTime as an RDM attribute and formats it with a fixed year-to-millisecond pattern
 * for Base64 encoding. Clone rebinds it to another parent element.
 */
using System;
using System.Collections.Generic;

using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    internal class RdmDateTimeAttribute : RdmAttribute<DateTime>
    {
        /// <inheritdoc />
        public RdmDateTimeAttribute(string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            DateTime value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<DateTime>> linkedAttributes = null) : 
            base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        /// <inheritdoc />
        public override string GetBase64TextValue()
        {
            // The pattern carries millisecond precision and no time zone or offset, so the Kind of
            // Value does not appear in the encoded text.
            return RdmBase64Encoding.Base64Encode(Value.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
        }

        /// <inheritdoc />
        public override string GetTextValue()
        {
            var dateTimeValue = Value;
            return dateTimeValue.ToString(Value.ToString("yyyy-MM-ddTHH:mm:ss.fff"));
        }

        /// <inheritdoc />
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // Value and LastChange are both passed through, so the clone matches the original in
            // both timestamps.
            return new RdmDateTimeAttribute(Identifier, RdmRunTimeModel, newParent, Value, LastChange, IsHiddenElement, LinkedAttributes);
        }
    }
}
