/*
 * Lets the repository build Fixture objects through the generic factory interface, forwarding each
 * argument in the order the Fixture constructor expects.
 */
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Devices.Repository
{
    public class FixtureFactory : IStoredObjectFactory<Fixture>
    {
        public Fixture CreateObject (IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory,
            IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string type, string identifier)
        {
            return new Fixture (database, repositoryIdentifier, type, identifier, propertyFactory, propertySetFactory);
        }
    }
}
