/*
 * Abstract base for typed fault detail payloads, such as UpnPError.
 */
using System.Xml.Serialization;

namespace SympholightCore.Http.Soap
{
    public abstract class SoapFaultDetailsContent
    {
    }
}
