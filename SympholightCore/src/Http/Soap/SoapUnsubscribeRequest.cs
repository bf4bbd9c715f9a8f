/*
 * Payload for Unsubscribe carrying the Handle string as a child element in no namespace.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class SoapUnsubscribeRequest : SoapBodyContent
    {
        [XmlElement(ElementName = "Handle", Namespace = "")]
        public String Handle { get; set; }
    }
}
