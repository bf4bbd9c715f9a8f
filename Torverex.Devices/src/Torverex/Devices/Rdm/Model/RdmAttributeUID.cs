/*
 * Typed attribute holding an RdmUniqueId. Both the text and base64 forms start from
 * RdmUniqueId.ToString(), the base64 form being that text passed through Converter.StringToBase64.
 * It uses the five-argument base constructor, so no hidden flag or linked attributes are passed
 * in.
 */
namespace Torverex.Devices.Rdm.Model
{
    using System;
    using Torverex.Contracts.Rdm;
    using Torverex.Devices.Rdm.Logic;
    using Torverex.Devices.Rdm.Model.RunTimeModel;
    using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

    class RdmAttributeUID : RdmAttribute<RdmUniqueId>
    {
        public RdmAttributeUID(string identifier, IRdmRunTimeModel model, RdmElement parent, RdmUniqueId value, DateTime lastChange)
            : base(identifier, model, parent, value, lastChange)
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
            // Only identifier, model, parent, value and timestamp are passed, so the clone is
            // built the same way as any new instance of this type.
            return new RdmAttributeUID(Identifier, RdmRunTimeModel, newParent, Value, LastChange);
        }
    }
}
