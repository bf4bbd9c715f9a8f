/*
 * Reply to GetChangedValues carrying a timestamp string and the returned key values, both as
 * children in no namespace.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class SoapGetChangedValuesResponse : SoapBodyContent
    {
        [XmlElement(ElementName = "Timestamp", Namespace = "")]
        public String Timestamp { get; set; }

        [XmlElement(ElementName = "Values", Namespace = "")]
        public KeyValuesRoot Values { get; set; }
    }
}
