/*
 * A repository of BlendedEffect objects bound to the Blended configuration repository type. It
 * builds each object through the injected factory. Construct passes the repository's own database,
 * property factories and identifier, together with the requested type and identifier. For unknown
 * types the factory throws NotSupportedException.
 */
using System;

using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Content;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;

namespace Torverex.OldRenderEngine.Repository
{
    public class EffectRepository : Repository<BlendedEffect>
    {
        private readonly IStoredObjectFactory<BlendedEffect> _factory;

        public EffectRepository(IStoredRepositoryAccessor storedRepositoryAccessor, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, ISubscriptionObserver subscriptionObserver, IStoredObjectFactory<BlendedEffect> factory )
            : base(storedRepositoryAccessor, propertyFactory, propertySetFactory, subscriptionObserver, RepositoryType.Configuration.Blended, false)
        {
            // The factory is required because Construct always goes through it.
            if( factory == null )
                throw new ArgumentNullException( "factory" );
            _factory = factory;
        }

        protected override IStoredObjectFactory<BlendedEffect> ObjectFactory
        {
            get { return _factory; }
        }

        protected override BlendedEffect Construct(string type, string identifier)
        {
            return ObjectFactory.CreateObject(Database, PropertyFactory, PropertySetFactory, RepositoryIdentifier, type, identifier);
        }
    }
}
