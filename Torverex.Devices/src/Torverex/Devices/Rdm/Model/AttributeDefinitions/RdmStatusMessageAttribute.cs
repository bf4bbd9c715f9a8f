/*
 * Typed attribute holding an RdmStatusMessageWrapper. Text and base64 forms both start from the
 * wrapper's ToString(), the base64 form being that text passed through Converter.StringToBase64.
 * Clone rebuilds the attribute under a new parent, keeping identifier, model, timestamp, hidden
 * flag and linked attributes.
 */
namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections.Generic;
    using Torverex.Contracts.Rdm;
    using Torverex.Devices.Rdm.Model.RunTimeModel;
    using Torverex.Devices.Rdm.Logic;

    public class RdmStatusMessageAttribute : RdmAttribute<RdmStatusMessageWrapper>
    {
        public RdmStatusMessageAttribute(string identifier, IRdmRunTimeModel model, RdmElement parent, RdmStatusMessageWrapper value, DateTime lastChange, bool hiddenElement = false, IEnumerable<RdmAttribute<RdmStatusMessageWrapper>> linkedAttributes = null) 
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
            // The new attribute gets the result of Value.Clone() rather than the stored wrapper
            // itself, so the two attributes do not hold the same wrapper reference.
            return new RdmStatusMessageAttribute(Identifier, RdmRunTimeModel, newParent, Value.Clone(), LastChange, IsHiddenElement, LinkedAttributes);
        }
    }
}
