/*
 * Repository of fixtures under the identifier "symplfixturerepository", passing true to the base
 * constructor. Fixtures are built through an injected factory, and Construct hands it the base
 * class's database, property factories and repository identifier along with the requested type and
 * identifier.
 */
using System;
using Torverex.Base;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;

namespace Torverex.Devices.Repository
{
    /// <summary>
    /// Fixture repository. Use for CRUD of fixtures
    /// </summary>
    public class FixtureRepository : Repository<Fixture>
    {
        private readonly IStoredObjectFactory<Fixture> objectFactory;

        public FixtureRepository (IStoredRepositoryAccessor storedRepositoryAccessor,
            IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory,
            ISubscriptionObserver subscriptionObserver, IStoredObjectFactory<Fixture> factory) : base (
            storedRepositoryAccessor, propertyFactory, propertySetFactory, subscriptionObserver,
            "symplfixturerepository", true)
        {
            // A null factory fails at construction, before Construct could ever use it.
            objectFactory = factory ?? throw new ArgumentNullException ("argumentnullexceptionobjectfactory");
        }

        protected override IStoredObjectFactory<Fixture> ObjectFactory
        {
            get { return objectFactory; }
        }

        protected override Fixture Construct (string type, string identifier)
        {
            return ObjectFactory.CreateObject (Database, PropertyFactory, PropertySetFactory, RepositoryIdentifier,
                type, identifier);
        }
    }
}
