/*
 * Reply to GetValues: a timestamp string and the key values, written as Timestamp and Values
 * children with no namespace.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class SoapGetValuesResponse : SoapBodyContent
    {
        [XmlElement(ElementName = "Timestamp", Namespace = "")]
        public String Timestamp { get; set; }

        [XmlElement(ElementName = "Values", Namespace = "")]
        public KeyValuesRoot Values { get; set; }
    }
}
