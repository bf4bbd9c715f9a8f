/*
 * A data contract for how a location image is shown: its width, height, comment and X/Y position,
 * serialized in the order 0 to 4.
 */
using System.Runtime.Serialization;

namespace Torverex.Model.Locations
{
    [DataContract]
    public class LocationImageSettings
    {
        [DataMember(Order=0)]
        public double Width { get; set; }
        [DataMember(Order = 1)]
        public double Height { get; set; }
        [DataMember(Order=2)]
        public string Comment { get; set; }
        [DataMember(Order=3)]
        public double PositionX { get; set; }
        [DataMember(Order=4)]
        public double PositionY { get; set; }
    }
}
