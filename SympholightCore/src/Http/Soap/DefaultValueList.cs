/*
 * Holds the repeated ValueElement children as one flat array, with no wrapping element around
 * them.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class DefaultValueList
    {
        [XmlElement(ElementName = "ValueElement")]
        public ValueElement[] ValueElement { get; set; }
    }
}
