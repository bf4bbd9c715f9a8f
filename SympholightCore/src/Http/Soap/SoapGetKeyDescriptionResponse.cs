/*
 * Reply to GetKeyDescription carrying a Description element, in no namespace, whose content maps
 * to KeyDescriptionsRoot.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class SoapGetKeyDescriptionResponse : SoapBodyContent
    {
        [XmlElement(ElementName = "Description", Namespace = "")]
        public KeyDescriptionsRoot Description { get; set; }
    }
}
