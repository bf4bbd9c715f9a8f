/*
 * Payload for GetSubscribedValues. It carries a Handle string and a Timestamp string, both as
 * children in no namespace.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class SoapGetSubscribedValuesRequest : SoapBodyContent
    {
        [XmlElement(ElementName = "Handle", Namespace = "")]
        public String Handle { get; set; }

        [XmlElement(ElementName = "Timestamp", Namespace = "")]
        public String Timestamp { get; set; }
    }
}
