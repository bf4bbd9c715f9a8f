/*
 * Reply to Subscribe returning a Handle string, the same type of field that the Unsubscribe and
 * GetSubscribedValues requests send.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class SoapSubscribeResponse : SoapBodyContent
    {
        [XmlElement(ElementName = "Handle", Namespace = "")]
        public String Handle { get; set; }
    }
}
