/*
 * Represents the SOAP Body element, with an operation payload in Content and a fault in Fault.
 * Content is typed as the abstract SoapBodyContent. The serializer picks the element name from the
 * object's runtime type when writing, and picks the type from the element name when reading. Each
 * operation has a request type and a response type, all in the service namespace.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    [XmlRoot(ElementName = "Body", Namespace = "http://schemas.xmlsoap.org/soap/envelope/", IsNullable = false)]
    public class SoapBody
    {
        /// <summary>
        /// Each XmlElement entry binds one subtype to one element name. A SoapBodyContent subtype
        /// not listed here cannot be serialized as Content, and an element name not listed is not
        /// read into Content. The GetKeyDescription reply is mapped to the name
        /// KeyDescriptionResponse, and only that exact name is matched when reading.
        /// </summary>
        [XmlElement(
            // request
            typeof(SoapSubscribeRequest),
            ElementName = "Subscribe",
            Namespace = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1"

            // response
        ), XmlElement(
            typeof(SoapSubscribeResponse),
            ElementName = "SubscribeResponse",
            Namespace = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1"

            // request
        ), XmlElement(
            typeof(SoapUnsubscribeRequest),
            ElementName = "Unsubscribe",
            Namespace = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1"

            // response
        ), XmlElement(
            typeof(SoapUnsubscribeResponse),
            ElementName = "UnsubscribeResponse",
            Namespace = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1"

            // request
        ), XmlElement(
            typeof(SoapGetSubscribedValuesRequest),
            ElementName = "GetSubscribedValues",
            Namespace = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1"

            // response
        ), XmlElement(
            typeof(SoapGetSubscribedValuesResponse),
            ElementName = "GetSubscribedValuesResponse",
            Namespace = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1"

            // request
        ), XmlElement(
            typeof(SoapGetValuesRequest),
            ElementName = "GetValues",
            Namespace = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1"

            // response
        ), XmlElement(
            typeof(SoapGetValuesResponse),
            ElementName = "GetValuesResponse",
            Namespace = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1"

            // request
        ), XmlElement(
            typeof(SoapGetChangedValuesRequest),
            ElementName = "GetChangedValues",
            Namespace = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1"

            // response
        ), XmlElement(
            typeof(SoapGetChangedValuesResponse),
            ElementName = "GetChangedValuesResponse",
            Namespace = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1"

            // request
        ), XmlElement(
            typeof(SoapSetValuesRequest),
            ElementName = "SetValues",
            Namespace = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1"

            // response
        ), XmlElement(
            typeof(SoapSetValuesResponse),
            ElementName = "SetValuesResponse",
            Namespace = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1"

            // request
        ), XmlElement(
            typeof(SoapGetKeyDescriptionRequest),
            ElementName = "GetKeyDescription",
            Namespace = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1"

            // response
        ), XmlElement(
            typeof(SoapGetKeyDescriptionResponse),
            ElementName = "KeyDescriptionResponse",
            Namespace = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1")]
        public SoapBodyContent Content;

        /// <summary>
        /// Has no XmlElement attribute, so it is written as an element named Fault in SoapBody's
        /// envelope namespace, and left out when null.
        /// </summary>
        public SoapFault Fault;
    }
}
