/*
 * Holds a fault's detail element contents. A UPnPError child in the UPnP control namespace is read
 * into Content as a UpnPError, and any other child elements are kept as raw XML in
 * UnspecifiedContent.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    [XmlRoot(ElementName = "detail", Namespace = "http://schemas.xmlsoap.org/soap/envelope/", IsNullable = false)]
    public class SoapFaultDetails
    {
        [XmlElement(
            // custom
            typeof(UpnPError),
            ElementName = "UPnPError",
            Namespace = "urn:schemas-upnp-org:control-1-0"
        )]
        public SoapFaultDetailsContent Content;

        [XmlAnyElement]
        public XmlElement[] UnspecifiedContent;
    }
}
