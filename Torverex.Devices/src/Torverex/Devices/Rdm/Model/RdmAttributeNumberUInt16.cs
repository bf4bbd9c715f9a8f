/*
 * Typed attribute holding a 16-bit unsigned number. The base64 form formats the number with the
 * invariant culture and passes it through Converter.StringToBase64, while GetTextValue uses plain
 * ToString(). Clone rebuilds the attribute under a new parent with the same value, timestamp,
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

    class RdmAttributeNumberUInt16 : RdmAttribute<UInt16>
    {
        public RdmAttributeNumberUInt16(string identifier, IRdmRunTimeModel model, RdmElement parent, 
            UInt16 value, DateTime lastChange, bool hiddenElement = false, 
            IEnumerable<RdmAttribute<UInt16>> linkedAttributes = null) 
            : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        public override string GetBase64TextValue()
        {
            // The invariant culture keeps this form independent of the thread culture; e.g. 1500
            // becomes "1500" before encoding.
            return Converter.StringToBase64(Value.ToString(CultureInfo.InvariantCulture));
        }

        public override string GetTextValue()
        {
            return Value.ToString();
        }

        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            return new RdmAttributeNumberUInt16(Identifier, RdmRunTimeModel, newParent, Value, LastChange, IsHiddenElement, LinkedAttributes);
        }
    }
}
