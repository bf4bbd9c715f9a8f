/*
 * Typed attribute whose value is stored as sbyte but shown as an unsigned byte. Both the text and
 * base64 forms reinterpret the stored bits as byte before formatting, and the base64 form then
 * passes the text through Converter.StringToBase64. Clone keeps the stored sbyte, timestamp,
 * hidden flag and linked attributes.
 */
namespace Torverex.Devices.Rdm.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Torverex.Contracts.Rdm;
    using Torverex.Devices.Rdm.Logic;
    using Torverex.Devices.Rdm.Model.RunTimeModel;

    class RdmAttributeNumberUInt8 : RdmAttribute<sbyte>
    {
        public RdmAttributeNumberUInt8(string identifier, IRdmRunTimeModel model, RdmElement parent, 
            sbyte value, DateTime lastChange, bool hiddenElement = false, 
            IEnumerable<RdmAttribute<sbyte>> linkedAttributes = null) 
            : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        public override string GetBase64TextValue()
        {
            // The unchecked cast keeps the bit pattern, so a stored -1 formats as "255" and -128
            // as "128"; values 0 to 127 print unchanged.
            return Converter.StringToBase64(unchecked((byte)Value).ToString(CultureInfo.InvariantCulture));
        }

        public override string GetTextValue()
        {
            // Same reinterpretation as the base64 form, but formatted without an explicit culture.
            return unchecked((byte)Value).ToString();
        }

        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            return new RdmAttributeNumberUInt8(Identifier, RdmRunTimeModel, newParent, Value, LastChange, IsHiddenElement, LinkedAttributes);
        }
    }
}
