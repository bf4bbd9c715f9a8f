/*
 * Empty reply payload for Unsubscribe, with no child elements.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class SoapUnsubscribeResponse : SoapBodyContent
    {
    }
}
