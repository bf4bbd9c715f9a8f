/*
 * Root SOAP Envelope element holding an optional Header and the Body, both in the envelope
 * namespace.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    [XmlRoot(ElementName = "Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/", IsNullable = false)]
    public class SoapEnvelope
    {
        public SoapBody Body;

        public SoapHeader Header;

        /// <summary>
        /// The serializer emits these as namespace declarations on the Envelope element, binding
        /// the s prefix, instead of writing them as child content.
        /// </summary>
        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces Xmlns = new XmlSerializerNamespaces(new XmlQualifiedName[] {
                new XmlQualifiedName(String.Empty, String.Empty),
                new XmlQualifiedName("s", "http://schemas.xmlsoap.org/soap/envelope/")
            });
    }
}
