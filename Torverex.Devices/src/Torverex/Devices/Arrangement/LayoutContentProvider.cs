/*
 * Sets each effect's layout and group names by looking up the effect's TargetGroupId among the
 * groups of every layout in the shared layout model. The public overload keeps only
 * IEffectInternal instances and forwards them to the internal overload.
 */
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Content.Effects;
using Torverex.Contracts.Providers;
using System.Collections.Generic;
using System.Linq;

namespace Torverex.Devices.Arrangement {
    internal sealed class LayoutContentProvider : ILayoutContentProviderInternal, ILayoutContentProvider {
        private readonly LayoutModel _layoutModel;

        public LayoutContentProvider(LayoutModel layoutModel) {
            _layoutModel = layoutModel;
        }

        public void SetLayoutAndGroupName(IEnumerable<Torverex.Contracts.Content.Effects.IEffect> effects) {
            // Effects that do not implement IEffectInternal are dropped by OfType and keep their
            // current identifiers.
            SetLayoutAndGroupName(effects.OfType<IEffectInternal>());
        }

        public void SetLayoutAndGroupName(IEnumerable<IEffectInternal> effects) {
            foreach (IEffectInternal effect in effects) {
                foreach (Layout layout in _layoutModel.Layouts) {
                    foreach (LayoutGroup layoutGroup in layout.Groups) {
                        // There is no break, so if several groups share an ID, the last one found
                        // (in layout order, then group order) sets the names. An effect with no
                        // matching group is left unchanged.
                        if (layoutGroup.ID == effect.TargetGroupId) {
                            effect.LayoutIdentifier = layout.Name;
                            effect.GroupIdentifier = layoutGroup.Name;
                        }
                    }
                }
            }
        }
    }
}
