/*
 * Wraps a 32-bit signed integer as a typed RDM attribute. It offers culture-dependent plain text,
 * invariant-culture Base64 text, and a copy bound to a different parent element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    internal class RdmInt32Attribute : RdmAttribute<Int32>
    {
        /// <inheritdoc />
        public RdmInt32Attribute(string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            int value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<Int32>> linkedAttributes = null) : 
            base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        /// <inheritdoc />
        public override string GetBase64TextValue()
        {
            // The default format adds no group separators, so -1000 is encoded from "-1000" under
            // invariant rules on every machine.
            return RdmBase64Encoding.Base64Encode(Value.ToString(CultureInfo.InvariantCulture));
        }

        /// <inheritdoc />
        public override string GetTextValue()
        {
            // This uses the current culture, so signs may differ from the Base64 form for negative
            // values.
            return Value.ToString();
        }

        /// <inheritdoc />
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // The copy differs from the source only in its parent; LastChange is kept rather than
            // refreshed.
            return new RdmInt32Attribute(Identifier, RdmRunTimeModel, newParent, Value, LastChange, IsHiddenElement, LinkedAttributes);
        }
        
    }
}
