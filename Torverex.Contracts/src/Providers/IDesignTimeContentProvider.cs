/*
 * Supplies design-time effects, either all or only those of one IEffect subtype, and checks
 * whether a Guid is in use.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Content.Effects;

namespace Torverex.Contracts.Providers
{
    public interface IDesignTimeContentProvider
    {
        IEnumerable<IEffect> GetEffects();
        IEnumerable<TEffect> GetEffects<TEffect>() where TEffect : IEffect;

        bool IsInUse(Guid id);
    }
}
