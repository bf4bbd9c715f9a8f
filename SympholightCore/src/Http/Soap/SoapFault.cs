/*
 * Maps a SOAP Fault element. Its four children use unqualified form, so detail, faultactor,
 * faultcode and faultstring are written and read without a namespace, while Fault itself is in the
 * envelope namespace.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    [XmlType(Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    [XmlRoot(ElementName = "Fault", Namespace = "http://schemas.xmlsoap.org/soap/envelope/", IsNullable = false)]
    public class SoapFault
    {
        [XmlElement(
            Form = XmlSchemaForm.Unqualified,
            ElementName = "detail")]
        public SoapFaultDetails Details;

        /// <summary>
        /// Kept as a plain string and typed anyURI only for the serializer.
        /// </summary>
        [XmlElement(
            Form = XmlSchemaForm.Unqualified,
            ElementName = "faultactor",
            DataType = "anyURI")]
        public String FaultActor;

        [XmlElement(
            Form = XmlSchemaForm.Unqualified,
            ElementName = "faultcode")]
        public String FaultCode;

        [XmlElement(
            Form = XmlSchemaForm.Unqualified,
            ElementName = "faultstring")]
        public String FaultString;
    }
}
