/*
 * XML shape for an element whose single Value child holds a DefaultValueList.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class DefaultValueElement
    {
        [XmlElement(ElementName = "Value")]
        public DefaultValueList Value { get; set; }
    }
}
