/*
 * Repository of Layout entries that passes "Layout" and true to the Repository base and hands the
 * building of each entry to an injected factory. Construct, the base override, forwards the
 * repository's own database, property factories and repository identifier together with the
 * requested type and identifier. The factory then picks the concrete class, so the factory decides
 * which stored types this repository can hold.
 */
using System;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;

namespace Torverex.Devices.Repository
{
    /// <summary>
    ///     A repository that is used for the configurable objects in the configuration repository.
    /// </summary>
    public class LayoutRepository : Repository<Layout>
    {
        #region Variables
        #region Private

        readonly IStoredObjectFactory<Layout> m_oFactory;
        #endregion
        #endregion

        /// <summary>
        ///     Initializes the repository class.
        /// </summary>
        public LayoutRepository(IStoredRepositoryAccessor storedRepositoryAccessor,
                                                              IStoredPropertyFactory propertyFactory,
                                                              IStoredPropertySetFactory propertySetFactory,
                                                              ISubscriptionObserver subscriptionObserver,
                                                              IStoredObjectFactory<Layout> factory)
            : base(storedRepositoryAccessor, propertyFactory, propertySetFactory, subscriptionObserver, "Layout", true)
        {
            // The factory is required at construction time. A null factory fails here instead of
            // failing later, when the first entry is constructed.
            m_oFactory = factory ?? throw new ArgumentNullException("factory");
        }

        #region Repository implementation
        protected override IStoredObjectFactory<Layout> ObjectFactory
        {
            get { return this.m_oFactory; }
        }

        protected override Layout Construct(string type, string identifier)
        {
            // With LayoutFactory as the factory, a type other than the 2D or 3D constant gives
            // null here instead of an exception.
            return ObjectFactory.CreateObject(Database, PropertyFactory, PropertySetFactory, RepositoryIdentifier, type, identifier);
        }
        #endregion
    }
}
