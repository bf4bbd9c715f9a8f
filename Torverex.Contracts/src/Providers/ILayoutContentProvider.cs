/*
 * Sets the layout and group names on the given effects, which IEffect exposes read-only.
 */
using System.Collections.Generic;
using Torverex.Contracts.Content.Effects;

namespace Torverex.Contracts.Providers
{
    public interface ILayoutContentProvider
    {
        void SetLayoutAndGroupName(IEnumerable<IEffect> effects);
    }
}
