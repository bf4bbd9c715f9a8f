/*
 * Payload for GetChangedValues: a timestamp string and a key set. Both are written as child
 * elements with an empty namespace, so they carry no prefix.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class SoapGetChangedValuesRequest : SoapBodyContent
    {
        [XmlElement(ElementName = "Timestamp", Namespace = "")]
        public String Timestamp { get; set; }

        [XmlElement(ElementName = "Keys", Namespace = "")]
        public KeySetRoot Keys { get; set; }
    }
}
