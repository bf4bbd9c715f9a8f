/*
 * Groups DirectedValueElement entries repeated directly under one element, which also carries its
 * own integer index attribute.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class PredefinedValuesElement
    {
        [XmlAttribute(AttributeName = "index")]
        public Int32 Index { get; set; }

        [XmlElement(ElementName = "ValueElement")]
        public DirectedValueElement[] ValueElement { get; set; }
    }
}
