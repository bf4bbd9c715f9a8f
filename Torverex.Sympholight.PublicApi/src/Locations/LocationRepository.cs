/*
 * Manages Location objects in the distributed data store and is registered once as a
 * DistributedRepository. Lookups scan the base class's Objects collection. Create, update and
 * delete operations turn LocationInfo values or single fields into changes on a Location. Every
 * update method ends with Commit, and every one tolerates a null location by doing nothing and
 * returning null.
 */
using System.Collections.Generic;
using System.Linq;
using Torverex.DistributedData;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Model.Locations;

namespace Torverex.Sympholight.PublicApi.Locations
{
    [SingletonService(typeof(DistributedRepository))]
    public sealed class LocationRepository : LocationRepository<Location>
    {
        public LocationRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories)
            : base(instanceRepositoryPool, functionRepositories)
        {
        }

        /// <summary>
        /// Factory the base repository calls to build a Location object for a given type and
        /// identifier.
        /// </summary>
        protected override Location Construct(string type, string identifier)
        {
            return new Location(this, type, identifier);
        }

        public Location GetLocation(string name)
        {
            // Linear scan with an exact, case-sensitive name match; returns null when nothing
            // matches and the first match when names repeat.
            return Objects.FirstOrDefault(Location => Location.Name == name);
        }

        public Location CreateLocation(LocationInfo locationInfo)
        {
            // The location name is passed as the identifier argument; a null result skips the
            // update and is returned as is.
            var location = CreateInstance(locationInfo.Name);
            if (location != null)
            {
                location = UpdateLocation(locationInfo, location);
            }
            
            return location;
        }

        public Location UpdateLocation(LocationInfo locationInfo, Location location)
        {
            if (location != null)
            {
                location.Name = locationInfo.Name;
                location.Image = locationInfo.Image;
                // Commit comes after both assignments, so name and image are committed together.
                location.Commit();
            }

            return location;
        }

        public Location UpdateLocationName(string locationName, Location location)
        {
            if (location != null)
            {
                location.Name = locationName;
                location.Commit();
            }

            return location;
        }

        public Location UpdateLocationImage(LocationImage image, Location location)
        {
            if (location != null)
            {
                location.Image = image;
                location.Commit();
            }

            return location;
        }

        public Location UpdateLocationImageData(LocationImageData imageData, Location location)
        {
            if (location != null)
            {
                // Assumes the location already has an Image; only its data is replaced before
                // committing.
                location.Image.ImageData = imageData;
                location.Commit();
            }

            return location;
        }

        public Location UpdateLocationImageSettings(LocationImageSettings settings, Location location)
        {
            if (location != null)
            {
                location.Image.ImageSettings = settings;
                location.Commit();
            }

            return location;
        }

        public bool DeleteLocation(Location location)
        {
            // Returns false only for a null location; otherwise it deletes by identifier and
            // reports true without checking the outcome.
            if (location == null)
            {
                return false;
            }

            DeleteObject(location.Identifier);
            return true;
        }

        public void ClearLocations()
        {
            // Removes every location held by the base repository.
            Clear();
        }
    }
}
