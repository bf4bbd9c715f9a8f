/*
 * Empty payload for GetKeyDescription; it serializes to an element with no child elements.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SympholightCore.Http.Soap
{
    [Serializable]
    public class SoapGetKeyDescriptionRequest : SoapBodyContent
    {
    }
}
