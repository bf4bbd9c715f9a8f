/*
 * Declares one method that takes an enumerable of effects and returns nothing.
 */
using System.Collections.Generic;
using Torverex.Contracts.Internal.Content.Effects;

namespace Torverex.Contracts.Internal.Content
{
    public interface ILayoutContentProviderInternal
    {
        void SetLayoutAndGroupName(IEnumerable<IEffectInternal> effects);
    }
}
