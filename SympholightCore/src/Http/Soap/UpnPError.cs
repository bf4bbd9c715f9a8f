/*
 * Typed UPnP error found inside a fault's detail element. Its errorCode and errorDescription
 * children are unqualified, and errorCode must parse as an integer or reading the fault fails.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    [XmlType(Namespace = "urn:schemas-upnp-org:control-1-0")]
    [XmlRoot(ElementName = "UPnPError", Namespace = "urn:schemas-upnp-org:control-1-0", IsNullable = false)]
    public class UpnPError : SoapFaultDetailsContent
    {
        [XmlElement(
            Form = XmlSchemaForm.Unqualified,
            ElementName = "errorCode")]
        public Int32 ErrorCode { get; set; }

        [XmlElement(
            Form = XmlSchemaForm.Unqualified,
            ElementName = "errorDescription")]
        public String ErrorDescription { get; set; }

        /// <summary>
        /// Unlike SoapBodyContent, there is no constructor here that fills this in.
        /// </summary>
        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces Xmlns;
    }
}
