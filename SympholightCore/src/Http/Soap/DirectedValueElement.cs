/*
 * Describes one indexed value with a direction. All three are read from and written to XML
 * attributes, and only index is parsed as an integer.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class DirectedValueElement
    {
        [XmlAttribute(AttributeName = "index")]
        public Int32 Index { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public String Value { get; set; }

        [XmlAttribute(AttributeName = "direction")]
        public String Direction { get; set; }
    }
}
