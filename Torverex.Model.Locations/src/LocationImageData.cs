/*
 * A data contract for an image's MIME type and its raw bytes, serialized in that order.
 */
using System;
using System.Runtime.Serialization;

namespace Torverex.Model.Locations
{
    [DataContract]
    public class LocationImageData
    {
        [DataMember(Order = 0)]
        public string MimeType { get; set; }
        [DataMember(Order=1)]
        public Byte [] Data { get; set; }
    }
}
