/*
 * Wraps a 16-bit signed integer as a typed RDM attribute. It offers culture-dependent plain text,
 * invariant-culture Base64 text, and a copy bound to a different parent element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    internal class RdmInt16Attribute : RdmAttribute<Int16>
    {
        /// <inheritdoc />
        public RdmInt16Attribute(string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            short value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<short>> linkedAttributes = null) : 
            base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        /// <inheritdoc />
        public override string GetBase64TextValue()
        {
            // Invariant formatting gives a plain leading minus, so -5 is encoded from "-5"
            // whatever the current culture's negative sign is.
            return RdmBase64Encoding.Base64Encode(Value.ToString(CultureInfo.InvariantCulture));
        }

        /// <inheritdoc />
        public override string GetTextValue()
        {
            // This uses the current culture, so a negative value may show a culture-specific sign
            // here that the Base64 form never has.
            return Value.ToString();
        }

        /// <inheritdoc />
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // The copy differs from the source only in its parent; LastChange is kept rather than
            // refreshed.
            return new RdmInt16Attribute(Identifier, RdmRunTimeModel, newParent, Value, LastChange, IsHiddenElement, LinkedAttributes);
        }
        
    }
}
