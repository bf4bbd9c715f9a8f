/*
 * Turns a stored type string into the matching concrete BlendedEffect. It compares the string with
 * VideoEffect.Type and then ColorGradientEffect.Type, and builds the matching subclass with the
 * caller's repository context.
 */
using Torverex.Contracts.Internal.KeyValueStore;
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Repository
{
    public class BlendedEffectFactory : IStoredObjectFactory<BlendedEffect>
    {
        public BlendedEffect CreateObject(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string type, string identifier)
        {
            if (type == VideoEffect.Type)
                return new VideoEffect(database, repositoryIdentifier, identifier, propertyFactory, propertySetFactory);

            if (type == ColorGradientEffect.Type)
                return new ColorGradientEffect(database, repositoryIdentifier, identifier, propertyFactory, propertySetFactory);

            // Any other type string fails here, so the repository can only construct these two
            // effect kinds.
            throw new NotSupportedException("The effect type is not supported: " + type);
        }
    }
}
