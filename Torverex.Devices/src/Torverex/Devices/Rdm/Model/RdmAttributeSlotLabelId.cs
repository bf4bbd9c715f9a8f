/*
 * Typed attribute holding an RdmSlotLabelId enum value. Both the text and base64 forms come from
 * Enum.ToString(), which gives the member name for a named value, and the base64 form then passes
 * that text through Converter.StringToBase64. Clone rebuilds the attribute under a new parent,
 * keeping value, timestamp, hidden flag and linked attributes.
 */
namespace Torverex.Devices.Rdm.Model
{
    using System;
    using System.Collections.Generic;
    using Torverex.Devices.Rdm.Enum;
    using Torverex.Devices.Rdm.Logic;
    using Torverex.Devices.Rdm.Model.RunTimeModel;

    class RdmAttributeSlotLabelId : RdmAttribute<RdmSlotLabelId>
    {
        public RdmAttributeSlotLabelId(string identifier, IRdmRunTimeModel model, RdmElement parent, 
            RdmSlotLabelId value, DateTime lastChange, bool hiddenElement = false, 
            IEnumerable<RdmAttribute<RdmSlotLabelId>> linkedAttributes = null) 
            : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        public override string GetBase64TextValue()
        {
            // A value matching no named member is formatted as its number instead of a name.
            return Converter.StringToBase64(Value.ToString());
        }

        public override string GetTextValue()
        {
            return Value.ToString();
        }

        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            return new RdmAttributeSlotLabelId(Identifier, RdmRunTimeModel, newParent, Value, LastChange, IsHiddenElement, LinkedAttributes);
        }
    }
}
