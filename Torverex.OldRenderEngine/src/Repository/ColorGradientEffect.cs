/*
 * A blended effect without extra stored properties. It takes everything from BlendedEffect and
 * differs only in the type string it passes to the base constructor.
 */
using Torverex.Base.Utils;
using Torverex.Content;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.KeyValueStore;
using System;

namespace Torverex.OldRenderEngine.Repository
{
    public class ColorGradientEffect : BlendedEffect
    {
        public ColorGradientEffect(
            IStoredRepositoryAccessor database,
            string repositoryIdentifier,
            string identifier,
            IStoredPropertyFactory propertyFactory,
            IStoredPropertySetFactory propertySetFactory)
            : base(database, repositoryIdentifier, Type, identifier, propertyFactory, propertySetFactory)
        {
        }

        /// <summary>
        /// This string is the type stored with the object, and BlendedEffectFactory and the
        /// observer's class map match on it.
        /// </summary>
        public static string Type = "ColorGradient";
    }
}
