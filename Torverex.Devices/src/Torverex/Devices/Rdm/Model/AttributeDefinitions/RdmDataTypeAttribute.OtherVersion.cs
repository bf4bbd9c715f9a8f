/*
 * Stores an RdmDataType enum value as an RDM attribute that is always hidden. It is rendered as
 * the enum's text, either plain or Base64-encoded.
 */
using System;
using System.Collections.Generic;

using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    internal class RdmDataTypeAttribute : RdmAttribute<RdmDataType>
    {
        /// <inheritdoc />
        public RdmDataTypeAttribute(string identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            RdmDataType value, 
            DateTime lastChange,
            IEnumerable<RdmAttribute<RdmDataType>> linkedAttributes = null) : 
            base(identifier, model, parent, value, lastChange, true, linkedAttributes)
        {
        }

        /// <inheritdoc />
        public override string GetBase64TextValue()
        {
            // Enum ToString yields the member name, or the number when the value matches no named
            // member.
            return RdmBase64Encoding.Base64Encode(Value.ToString());
        }

        /// <inheritdoc />
        public override string GetTextValue()
        {
            return Value.ToString();
        }

        /// <inheritdoc />
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // The hidden flag is not passed because the constructor always sets it.
            return new RdmDataTypeAttribute(Identifier, RdmRunTimeModel, newParent, Value, LastChange, LinkedAttributes);
        }
    }
}
