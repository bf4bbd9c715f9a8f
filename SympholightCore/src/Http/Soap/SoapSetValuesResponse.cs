/*
 * Empty reply payload for SetValues, with no child elements.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class SoapSetValuesResponse : SoapBodyContent
    {
    }
}
