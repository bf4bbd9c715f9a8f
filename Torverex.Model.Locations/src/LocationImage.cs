/*
 * A data contract that pairs an image's raw data with its display settings, serialized in the
 * declared order.
 */
using System.Runtime.Serialization;

namespace Torverex.Model.Locations
{
    [DataContract]
    public class LocationImage
    {
        [DataMember(Order=0)]
        public LocationImageData ImageData { get; set; }
        [DataMember(Order = 1)]
        public LocationImageSettings ImageSettings { get; set; }
    }
}
