/*
 * Typed attribute holding an RdmVersion. Both the text and base64 forms start from
 * RdmVersion.ToString(), the base64 form being that text passed through Converter.StringToBase64.
 * Clone rebuilds the attribute under a new parent, keeping identifier, model, value, timestamp,
 * hidden flag and linked attributes.
 */
namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections.Generic;
    using Torverex.Contracts.Rdm;
    using Torverex.Devices.Rdm.Model.RunTimeModel;
    using Torverex.Devices.Rdm.Logic;
    using Torverex.Devices.Rdm.Structs;

    public class RdmVersionAttribute : RdmAttribute<RdmVersion>
    {
        public RdmVersionAttribute(string identifier, IRdmRunTimeModel model, RdmElement parent, RdmVersion value, DateTime lastChange, bool hiddenElement = false, IEnumerable<RdmAttribute<RdmVersion>> linkedAttributes = null) 
            : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        public override string GetBase64TextValue()
        {
            return Converter.StringToBase64(Value.ToString());
        }

        public override string GetTextValue()
        {
            return Value.ToString();
        }

        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // Value is handed over as stored; only the parent differs from the original.
            return new RdmVersionAttribute(Identifier, RdmRunTimeModel, newParent, Value, LastChange, IsHiddenElement, LinkedAttributes);
        }
    }
}
