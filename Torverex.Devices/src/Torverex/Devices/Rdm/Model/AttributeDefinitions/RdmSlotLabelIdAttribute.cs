/*
 * Keeps an RdmSlotLabelId enum value as an RDM attribute. It renders the enum text plain or
 * Base64-encoded and can be cloned under a new parent element.
 */
using System;
using System.Collections.Generic;

using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    internal class RdmSlotLabelIdAttribute : RdmAttribute<RdmSlotLabelId>
    {
        /// <inheritdoc />
        public RdmSlotLabelIdAttribute(string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            RdmSlotLabelId value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<RdmSlotLabelId>> linkedAttributes = null) : 
            base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        /// <inheritdoc />
        public override string GetBase64TextValue()
        {
            // Enum ToString gives the member name, or the numeric value when no named member
            // matches, so renaming a member changes the encoded text.
            return RdmBase64Encoding.Base64Encode(Value.ToString());
        }

        /// <inheritdoc />
        public override string GetTextValue()
        {
            // This returns the same string that the Base64 form encodes.
            return Value.ToString();
        }

        /// <inheritdoc />
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // The clone keeps identifier, value, LastChange, the hidden flag and linked
            // attributes, and only moves to newParent.
            return new RdmSlotLabelIdAttribute(Identifier, RdmRunTimeModel, newParent, Value, LastChange, IsHiddenElement, LinkedAttributes);
        }
    }
}
