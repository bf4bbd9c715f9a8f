/*
 * Wraps a bool as a typed RDM attribute that can give its value as text or as Base64-encoded text,
 * and can copy itself under another parent element. The RdmAttribute<bool> base holds the value
 * and its state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    internal class RdmBoolAttribute : RdmAttribute<bool>
    {
        /// <inheritdoc />
        public RdmBoolAttribute(string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            bool value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<bool>> linkedAttributes = null) : 
            base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        /// <inheritdoc />
        public override string GetBase64TextValue()
        {
            // Boolean formatting ignores the culture argument, so true becomes "True" before it is
            // passed to RdmBase64Encoding.Base64Encode.
            return RdmBase64Encoding.Base64Encode(Value.ToString(CultureInfo.InvariantCulture));
        }

        /// <inheritdoc />
        public override string GetTextValue()
        {
            return Value.ToString();
        }

        /// <inheritdoc />
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // The copy keeps Identifier, Value, LastChange, the hidden flag and the linked
            // attributes, and only the parent becomes newParent.
            return new RdmBoolAttribute(Identifier, RdmRunTimeModel, newParent, Value, LastChange, IsHiddenElement, LinkedAttributes);
        }
    }
}
