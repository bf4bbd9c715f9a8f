/*
 * Base class for the operation payloads. Each instance declares the u prefix for the service
 * namespace, and ToEnvelope wraps the payload as the Content of a new Body.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    public abstract class SoapBodyContent
    {
        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces Xmlns;

        protected SoapBodyContent()
        {
            Xmlns = new XmlSerializerNamespaces(new XmlQualifiedName[] {
                new XmlQualifiedName("u", "urn:schemas-upnp-org:service:TransactionalKeyValueService:1")
            });
        }

        /// <summary>
        /// Header is set to null, so the serializer writes no Header element.
        /// </summary>
        public SoapEnvelope ToEnvelope()
        {
            return new SoapEnvelope
            {
                Header = null,
                Body = new SoapBody
                {
                    Content = this
                }
            };
        }
    }
}
