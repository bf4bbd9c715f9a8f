/*
 * Payload for SetValues carrying the key values in a Values element with no namespace.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class SoapSetValuesRequest : SoapBodyContent
    {
        [XmlElement(ElementName = "Values", Namespace = "")]
        public KeyValuesRoot Values { get; set; }
    }
}
