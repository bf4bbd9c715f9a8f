/*
 * Models the SOAP Header loosely: its child elements and attributes are kept as raw XML nodes
 * rather than mapped to typed members.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    [XmlRoot(ElementName = "Header", Namespace = "http://schemas.xmlsoap.org/soap/envelope/", IsNullable = false)]
    public class SoapHeader
    {
        [XmlAnyElement]
        public XmlElement[] Elements;

        [XmlAnyAttribute]
        public XmlAttribute[] Attributes;
    }
}
