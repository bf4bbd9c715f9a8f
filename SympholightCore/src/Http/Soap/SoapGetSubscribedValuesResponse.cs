/*
 * Reply to GetSubscribedValues carrying a timestamp and the key values, in no namespace.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class SoapGetSubscribedValuesResponse : SoapBodyContent
    {
        /// <summary>
        /// The property is named Timestamp, but its XML element is CurrentTimestamp.
        /// </summary>
        [XmlElement(ElementName = "CurrentTimestamp", Namespace = "")]
        public String Timestamp { get; set; }

        [XmlElement(ElementName = "Values", Namespace = "")]
        public KeyValuesRoot Values { get; set; }
    }
}
