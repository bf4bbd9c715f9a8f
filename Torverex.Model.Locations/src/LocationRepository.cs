/*
 * A base repository for locations. It passes "Locations", false and 1 to the distributed
 * repository base, and it creates locations under fresh GUID identifiers.
 */
using Torverex.DistributedData;
using System.Collections.Generic;

namespace Torverex.Model.Locations
{
    public abstract class LocationRepository<Tlocation> : DistributedRepository<Tlocation> where Tlocation : Location
    {
        protected const string ObjectType = "Location";
        public const int CurrentVersion = 1;

        protected LocationRepository(InstanceRepositoryPool instanceRepositoryPool,
            IEnumerable<FunctionRepository> functionRepositories)
            : base(instanceRepositoryPool, "Locations", functionRepositories, false, 1)
        {
        }

        protected Location CreateInstance(string name)
        {
            Location location = CreateObject(ObjectType, System.Guid.NewGuid().ToString());
            // If CreateObject gives null, no name is set and null is returned to the caller.
            if (location != null) location.Name = name;
            return location;
        }

    }
}
