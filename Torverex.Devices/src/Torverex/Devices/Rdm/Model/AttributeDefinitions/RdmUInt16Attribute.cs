/*
 * Wraps a 16-bit unsigned integer as a typed RDM attribute. It offers plain text,
 * invariant-culture Base64 text, and a copy bound to a different parent element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    internal class RdmUInt16Attribute : RdmAttribute<UInt16>
    {
        /// <inheritdoc />
        public RdmUInt16Attribute(string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            ushort value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<ushort>> linkedAttributes = null) : 
            base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        /// <inheritdoc />
        public override string GetBase64TextValue()
        {
            // Invariant culture fixes the digits that get encoded, so the maximum 65535 is encoded
            // from "65535" with no group separators.
            return RdmBase64Encoding.Base64Encode(Value.ToString(CultureInfo.InvariantCulture));
        }

        /// <inheritdoc />
        public override string GetTextValue()
        {
            // This uses the current culture instead of the invariant one used for the Base64 form.
            return Value.ToString();
        }

        /// <inheritdoc />
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // The copy differs from the source only in its parent; LastChange is kept rather than
            // refreshed.
            return new RdmUInt16Attribute(Identifier, RdmRunTimeModel, newParent, Value, LastChange, IsHiddenElement, LinkedAttributes);
        }
    }
}
