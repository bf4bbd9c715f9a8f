/*
 * Payload for GetValues naming the requested keys in a Keys element in no namespace.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class SoapGetValuesRequest : SoapBodyContent
    {
        [XmlElement(ElementName = "Keys", Namespace = "")]
        public KeySetRoot Keys { get; set; }
    }
}
