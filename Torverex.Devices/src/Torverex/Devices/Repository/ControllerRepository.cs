/*
 * Stores controllers under the controller designator and delegates the building of each one to an
 * injected factory, which Construct calls with the repository's own database, property factories
 * and identifier.
 */
namespace Torverex.Devices.Repository
{
    using Torverex.Base.Internal;
    using Torverex.Contracts.Internal.KeyValueStore;
    using Torverex.Contracts.Internal.PublishSubscribe;
    using System;

    /// <summary>
    /// <see cref="ControllerRepository"/> is the object reference holder for all controller objects
    /// </summary>
    public class ControllerRepository : Repository<Controller>
    {
        readonly IStoredObjectFactory<Controller> _controllerFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControllerRepository"/> class.
        /// </summary>
        /// <param name="storedRepositoryAccessor">The database.</param>
        /// <param name="factory">The factory.</param>
        public ControllerRepository(IStoredRepositoryAccessor storedRepositoryAccessor, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, ISubscriptionObserver subscriptionObserver, IStoredObjectFactory<Controller> factory)
            : base(storedRepositoryAccessor, propertyFactory, propertySetFactory, subscriptionObserver, ControllerDesignators.ControllerDesignator, true)
        {
            // The base constructor has already run before this check, so a null factory fails only
            // after base setup.
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }
            _controllerFactory = factory;
        }

        protected override Controller Construct(string type, string identifier)
        {
            // Goes through ObjectFactory rather than the field; a null from the factory for an
            // unknown type is returned unchanged.
            return ObjectFactory.CreateObject(Database, PropertyFactory, PropertySetFactory, RepositoryIdentifier, type, identifier);
        }

        protected override IStoredObjectFactory<Controller> ObjectFactory
        {
            // Returns the instance checked in the constructor, so it is never null once
            // construction has succeeded.
            get { return _controllerFactory; }
        }
    }
}
