/*
 * A single indexed value read from index and value attributes; index must parse as an integer.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class ValueElement
    {
        [XmlAttribute(AttributeName = "index")]
        public Int32 Index { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public String Value { get; set; }
    }
}
