/*
 * Fills in, on each effect, the names of the layout and group that its TargetGroupId points to,
 * looked up in the LayoutModel given at construction. The IEffect overload keeps only
 * IEffectInternal instances and passes them to the other overload, which does the search.
 */
using Torverex.Contracts.Content.Effects;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Content.Effects;
using Torverex.Contracts.Providers;
using System.Collections.Generic;
using System.Linq;

namespace Torverex.Devices.Arrangement
{
  internal class LayoutContentProvider : ILayoutContentProviderInternal, ILayoutContentProvider
  {
    private readonly LayoutModel _layoutModel;

    public LayoutContentProvider(LayoutModel layoutModel)
    {
      _layoutModel = layoutModel;
    }

    public void SetLayoutAndGroupName(IEnumerable<IEffect> effects)
    {
      SetLayoutAndGroupName(effects.OfType<IEffectInternal>());
    }

    public void SetLayoutAndGroupName(IEnumerable<IEffectInternal> effects)
    {
      foreach (var effect in effects)
      {
        foreach (Layout layout in _layoutModel.Layouts)
        {
          foreach (LayoutGroup group in layout.Groups)
          {
            // The loops never break, so when several groups share an ID the last one visited wins.
            // An effect with no matching group keeps its previous names.
            if (group.ID == effect.TargetGroupId)
            {
              effect.LayoutIdentifier = layout.Name;
              effect.GroupIdentifier = group.Name;
            }
          }
        }
      }
    }
  }
}
