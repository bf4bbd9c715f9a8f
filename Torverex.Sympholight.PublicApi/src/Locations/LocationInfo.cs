/*
 * Carries a location's name and image as a settable object; the second constructor copies both
 * from an existing Location.
 */
using Torverex.Model.Locations;

namespace Torverex.Sympholight.PublicApi.Locations
{
    public class LocationInfo
    {
        public LocationInfo()
        {
        }

        public LocationInfo(Location location)
        {
            Name = location.Name;
            Image = location.Image;
        }
        public string Name { get; set; }

        public LocationImage Image { get; set; }
    }
}
