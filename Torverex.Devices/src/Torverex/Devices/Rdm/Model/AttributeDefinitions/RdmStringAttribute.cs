/*
 * Typed attribute holding a string. GetTextValue returns the stored string unchanged, and the
 * base64 form passes it through Converter.StringToBase64. Clone rebuilds the attribute under a new
 * parent with the same string, timestamp, hidden flag and linked attributes.
 */
namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Torverex.Devices.Rdm.Model.RunTimeModel;
    using Torverex.Devices.Rdm.Logic;

    public class RdmStringAttribute : RdmAttribute<string>
    {
        public RdmStringAttribute(string identifier, IRdmRunTimeModel model, RdmElement parent, string value, DateTime lastChange, bool hiddenElement = false, IEnumerable<RdmAttribute<string>> linkedAttributes = null) 
            : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        {
        }

        public override string GetBase64TextValue()
        {
            // On a string, ToString with a provider returns the same string; a null Value throws
            // NullReferenceException here, while GetTextValue just returns null.
            return Converter.StringToBase64(Value.ToString(CultureInfo.InvariantCulture));
        }

        public override string GetTextValue()
        {
            return Value;
        }

        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            return new RdmStringAttribute(Identifier, RdmRunTimeModel, newParent, Value, LastChange, IsHiddenElement, LinkedAttributes);
        }
    }
}
